/*
 * Builds a MillingConfig from an id, a price, two feed speeds, a spindle speed and a v-bit path
 * height, and outputs it for the EPath component. Every input except Id has a default, and each
 * value is range-checked before the config is built.
 */
using VelleNor.CAM.Models;
using ValneRen.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
namespace ValneRen.Components.CAM
{
    public class MillingConfigComponent : GH_Component
    {
        public MillingConfigComponent() : base("MillingConfig", "MillConfig", "", "TalvidorTools", "CAM") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Id has no default and is not optional, so the component waits until an id is
            // supplied.
            pManager.AddIntegerParameter("Id", "Id", "", GH_ParamAccess.item);
            // Defaults used when unconnected: price 4000, XY speed 75, Z speed 25, rotation 18000,
            // v-bit path height 3.
            pManager.AddIntegerParameter("Price", "Price", "", GH_ParamAccess.item, 4000);
            pManager.AddIntegerParameter("XySpeed", "XySpeed", "", GH_ParamAccess.item, 75);
            pManager.AddIntegerParameter("ZSpeed", "ZSpeed", "", GH_ParamAccess.item, 25);
            pManager.AddIntegerParameter("RotationSpeed", "RotationSpeed", "", GH_ParamAccess.item, 18000);
            pManager.AddIntegerParameter("v-bit-path-heigth", "v-bit-path-heigth", "", GH_ParamAccess.item, 3);
            Params.Input[1].Optional = true;
            Params.Input[2].Optional = true;
            Params.Input[3].Optional = true;
            Params.Input[4].Optional = true;
            Params.Input[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The parameter is named "MillingConfig", which is the name SetData uses below.
            pManager.AddParameter(new Param_MillingConfig("MillingConfig", "MC", "aaa", GH_ParamAccess.item));
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var id = 0;
            var price = 0;
            var xySpeed = 0;
            var zSpeed = 0;
            var rotationSpeed = 0;
            var vBitPathHeight = 0;
            DA.GetData("Id", ref id);
            DA.GetData("Price", ref price);
            DA.GetData("XySpeed", ref xySpeed);
            DA.GetData("ZSpeed", ref zSpeed);
            DA.GetData("RotationSpeed", ref rotationSpeed);
            DA.GetData("v-bit-path-heigth", ref vBitPathHeight);

            // Only negatives fail here, so an id of 0 is accepted.
            if (id < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Id must be greater than 0");
                return;
            }
            // Each check returns after its error, as the Sheet component does, so no config is built
            // from an out-of-range value.
            if (price < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Price must be greater than 0");
                return;
            }
            // Price, like Id, allows 0, but this speed and the values after it must be strictly
            // positive: an XY speed of 0 fails, while 1 passes.
            if (xySpeed <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "XySpeed must be greater than 0");
                return;
            }
            if (zSpeed <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ZSpeed must be greater than 0");
                return;
            }
            if (rotationSpeed <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "RotationSpeed must be greater than 0");
                return;
            }
            if (vBitPathHeight <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "v-bit-path-heigth must be greater than 0");
                return;
            }

            // The arguments follow the order of the inputs, and all of them have passed the checks
            // above.
            var milling = new MillingConfig(id, price, xySpeed, zSpeed, rotationSpeed, vBitPathHeight);
            DA.SetData("MillingConfig", milling);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.MillingConfig;

        public override Guid ComponentGuid => new Guid("DD64CCA5-E9B6-4055-9080-F0D79EE802D4");
    }
}
