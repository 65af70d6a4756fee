/*
 * Reads a whole file as text and outputs it as JSON for the other Json components. The text is not
 * parsed here, so an invalid file only fails later, in JsonItem for example.
 */
using Grasshopper.Kernel;
using System;
using System.IO;

namespace ValneRen.Components.CAM
{
    public class ReadJsonComponent : GH_Component
    {
        public ReadJsonComponent() : base("ReadJson", "ReadJson", "", "TalvidorTools", "Json") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "FilePath", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Json", "Json", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string filePath = "";
            DA.GetData("FilePath", ref filePath);

            // File.Exists is false for a null or empty path as well as for a missing file, so all
            // three give this one error.
            if (!File.Exists(filePath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "File does not exist");
                return;
            }

            // The whole file is loaded into a single string.
            var json = File.ReadAllText(filePath);
            DA.SetData("Json", json);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ReadJson;

        public override Guid ComponentGuid => new Guid("982BF3DE-BD43-483E-B1D3-A489F4FDA499");
    }
}
