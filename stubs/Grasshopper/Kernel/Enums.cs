// Stand-in for Grasshopper SDK enums (GH_ParamAccess, GH_RuntimeMessageLevel, GH_LoadingInstruction).
namespace Grasshopper.Kernel
{
    /// <summary>How a parameter hands its data to SolveInstance.</summary>
    public enum GH_ParamAccess
    {
        item,
        list,
        tree,
    }

    /// <summary>Severity of a runtime message.</summary>
    public enum GH_RuntimeMessageLevel
    {
        Remark,
        Warning,
        Error,
    }

    /// <summary>What a GH_AssemblyPriority tells the loader.</summary>
    public enum GH_LoadingInstruction
    {
        Proceed,
    }
}
