namespace Comma.GH.ColorGroups;

/// <summary>
/// Grasshopper reads this metadata to identify the add-in; Id must stay constant, or saved files
/// and loaders treat it as a different assembly.
/// </summary>
public partial class Comma_GH_ColorGroupsInfo : Grasshopper.Kernel.GH_AssemblyInfo
{
}
