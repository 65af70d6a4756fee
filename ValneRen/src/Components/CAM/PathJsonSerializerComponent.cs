/*
 * Turns an EPath into JSON text with PathJsonSerializer and outputs that text. The output can feed
 * WriteJson, TalvidorSend or JsonItem.
 */
using VelleNor.CAM.Models;
using VelleNor.CAM.Serializers;
using ValneRen.Params;
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace ValneRen.Components.CAM
{
    public class PathJsonSerializerComponent : GH_Component
    {
        public PathJsonSerializerComponent() : base("PathJsonSerializer", "PathJsonSerializer", "", "TalvidorTools", "CAM") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_EPath(), "EPath", "EPath", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("PathJson", "PathJson", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Path path = null;
            DA.GetData("EPath", ref path);

            // A missing path gives an error, and the serializer is never called with null.
            if (path == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "EPath is null");
                return;
            }

            // A new serializer is made on every solve, so no serializer state is kept from one run
            // to the next.
            var serializer = new PathJsonSerializer();
            var json = serializer.Serialize(path);

            DA.SetData("PathJson", json);
        }

        protected override Bitmap Icon => Properties.Resources.PathJsonSerializer;

        public override Guid ComponentGuid => new Guid("8E61BB11-9404-45E2-8F37-973A8F912F22");
    }
}
