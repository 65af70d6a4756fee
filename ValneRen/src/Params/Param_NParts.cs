/*
 * Declares the Grasshopper parameter for GH_NPath values, which wrap NestingParts, so components
 * can pass them through it; its default constructor uses item access.
 */
using ValneRen.Types;
using Grasshopper.Kernel;
using System;

namespace ValneRen.Params
{
    public class Param_NParts : GH_Param<GH_NPath>
    {
        public Param_NParts() : base("NParts", "NParts", "NParts", "TalvidorTools", "Params", GH_ParamAccess.item) { }
        public Param_NParts(IGH_InstanceDescription tag) : base(tag) { }
        public Param_NParts(IGH_InstanceDescription tag, GH_ParamAccess access) : base(tag, access) { }
        /// <summary>
        /// This overload uses the Talvidor category rather than TalvidorTools.
        /// </summary>
        public Param_NParts(string name, string nickname, string description, GH_ParamAccess access) : base(name, nickname, description, "Talvidor", "Params", access) { }

        /// <summary>
        /// Saved definitions refer to this parameter by this Guid, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("3B4C2EF1-E606-4D49-A326-42FE097F774E");
    }
}
