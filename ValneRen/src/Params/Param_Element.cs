using ValneRen.Types;
using Grasshopper.Kernel;
using System;

namespace ValneRen.Params
{
    /// <summary>
    /// Exposes GH_Element on the canvas.
    /// </summary>
    public class Param_Element : GH_Param<GH_Element>
    {
        public Param_Element() : base("Element", "Element", "Element", "TalvidorTools", "Params", GH_ParamAccess.item) { }
        public Param_Element(IGH_InstanceDescription tag) : base(tag) { }
        public Param_Element(IGH_InstanceDescription tag, GH_ParamAccess access) : base(tag, access) { }
        /// <summary>
        /// The default constructor files the param under TalvidorTools, while this overload uses
        /// Talvidor, so the two end up on different tabs.
        /// </summary>
        public Param_Element(string name, string nickname, string description, GH_ParamAccess access) : base(name, nickname, description, "Talvidor", "Params", access) { }

        /// <summary>
        /// Saved definitions find the param by this value, so it must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("2FE24F71-0D30-4D6C-9FC6-BB40E6E0BE39");
    }
}
