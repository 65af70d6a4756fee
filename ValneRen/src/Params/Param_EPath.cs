/*
 * Declares the Grasshopper parameter that carries GH_EPath values, so components can take and
 * return Path objects through it; its default constructor uses item access.
 */
using ValneRen.Types;
using Grasshopper.Kernel;
using System;

namespace ValneRen.Params
{
    public class Param_EPath : GH_Param<GH_EPath>
    {
        public Param_EPath() : base("EPath", "EPath", "EPath", "TalvidorTools", "Params", GH_ParamAccess.item) { }
        public Param_EPath(IGH_InstanceDescription tag) : base(tag) { }
        public Param_EPath(IGH_InstanceDescription tag, GH_ParamAccess access) : base(tag, access) { }
        /// <summary>
        /// This overload uses the Talvidor category rather than TalvidorTools.
        /// </summary>
        public Param_EPath(string name, string nickname, string description, GH_ParamAccess access) : base(name, nickname, description, "Talvidor", "Params", access) { }

        /// <summary>
        /// Saved definitions refer to this parameter by this Guid, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("2BC24003-2307-4911-A7E4-33BA8C0C3D62");
    }
}
