/*
 * Turns a Brep into a CAM element, and adds any digging curves supplied with it. The element is
 * output for use as an input of the Sheet component.
 */
using VelleNor.CAM.Elements;
using ValneRen.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
namespace ValneRen.Components.CAM
{
    public class ElementComponent : GH_Component
    {
        public ElementComponent() : base("Element", "Element", "", "TalvidorTools", "CAM") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "Brep", "", GH_ParamAccess.item);
            // This list is optional, so the element can be built from the Brep alone.
            pManager.AddCurveParameter("DiggingCurves", "DiggingCurves", "", GH_ParamAccess.list);
            Params.Input[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Element(), "Element", "Element", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Brep brep = null;
            var curves = new List<Curve>();
            DA.GetData("Brep", ref brep);
            DA.GetDataList("DiggingCurves", curves);

            // Without this check a missing Brep would be wrapped into an element, so the solve
            // stops with an error instead.
            if(brep == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Brep is null");
                return;
            }

            var element = new BrepElement(brep);

            // AddDiggingCurves is called only when at least one curve came in, and an empty input
            // leaves the element as built from the Brep.
            if(curves.Count > 0)
            {
                element.AddDiggingCurves(curves);
            }

            DA.SetData("Element", element);
        }

        public override Guid ComponentGuid => new Guid("7A126C80-59CB-4D0B-BFED-A178F619FACF");
    }
}
