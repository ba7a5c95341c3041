// Stand-in for Grasshopper: kernel enums and small types.
namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item = 0, list = 1, tree = 2 }
    public enum GH_RuntimeMessageLevel { Blank = -1, Remark = 0, Warning = 1, Error = 2 }
    public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64, septenary = 128, obscure = 65536 }
    public enum GH_ParamWireDisplay { @default = 0, faint = 1, hidden = 2 }
    public enum GH_IconDisplayMode { application = 0, icon = 1, name = 2 }
    public enum GH_LoadingInstruction { Proceed = 0, Abort = 1 }
    public enum GH_ParameterSide { Input = 0, Output = 1 }
    public enum GH_ParamKind { unknown = 0, floating = 1, input = 2, output = 3 }
    public enum GH_SolutionPhase { Blank = 0, Collecting = 1, Collected = 2, Computing = 3, Computed = 4, Failed = 5 }
}
