/*
 * Declares the Grasshopper parameter that carries GH_Sheet values, so components can pass Sheet
 * objects through it; its default constructor uses item access.
 */
using ValneRen.Types;
using Grasshopper.Kernel;
using System;

namespace ValneRen.Params
{
    public class Param_Sheet : GH_Param<GH_Sheet>
    {
        public Param_Sheet() : base("Sheet", "Sheet", "Sheet", "TalvidorTools", "Params", GH_ParamAccess.item) { }
        public Param_Sheet(IGH_InstanceDescription tag) : base(tag) { }
        public Param_Sheet(IGH_InstanceDescription tag, GH_ParamAccess access) : base(tag, access) { }
        /// <summary>
        /// This overload uses the Talvidor category rather than TalvidorTools.
        /// </summary>
        public Param_Sheet(string name, string nickname, string description, GH_ParamAccess access) : base(name, nickname, description, "Talvidor", "Params", access) { }

        /// <summary>
        /// Saved definitions refer to this parameter by this Guid, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("2393A99A-C159-4AC3-8DE1-D09EAA7794BE");
    }
}
