/*
 * Declares the Grasshopper parameter that carries GH_MillingConfig values, so components can pass
 * MillingConfig objects through it; its default constructor uses item access.
 */
using ValneRen.Types;
using Grasshopper.Kernel;
using System;

namespace ValneRen.Params
{
    public class Param_MillingConfig : GH_Param<GH_MillingConfig>
    {
        public Param_MillingConfig() : base("MillingConfig", "MillingConfig", "MillingConfig", "TalvidorTools", "Params", GH_ParamAccess.item) { }
        public Param_MillingConfig(IGH_InstanceDescription tag) : base(tag) { }
        public Param_MillingConfig(IGH_InstanceDescription tag, GH_ParamAccess access) : base(tag, access) { }
        /// <summary>
        /// This overload uses the Talvidor category instead of the default TalvidorTools.
        /// </summary>
        public Param_MillingConfig(string name, string nickname, string description, GH_ParamAccess access) : base(name, nickname, description, "Talvidor", "Params", access) { }

        /// <summary>
        /// Saved definitions refer to this parameter by this Guid, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("169F6334-F272-429B-B24D-6892D3D6F458");
    }
}
