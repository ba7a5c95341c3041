namespace Comma.GH.ColorGroups;

/// <summary>
/// Grasshopper reads this metadata to identify the add-in; Id must stay constant, or saved files
/// and loaders treat it as a different assembly.
/// </summary>
public class Comma_GH_ColorGroupsInfo : Grasshopper.Kernel.GH_AssemblyInfo
{
    public override string Name => "ColorGroups";

    public override System.Drawing.Bitmap? Icon => null;

    public override string Description => 
        "Keeps your canvas clean automatically — new params always show nicknames in icon mode, " +
        "groups are colored by name prefix, and cross-group wires are fainted without any manual steps.";

    public override System.Guid Id => new System.Guid("7c10d56c-539c-4f3a-b092-351f70997ee2");

    public override string AuthorName => "Alex Sample";

    public override string AuthorContact => "author@mail.example";

    public override string AssemblyVersion => GetType().Assembly.GetName().Version!.ToString();
}
