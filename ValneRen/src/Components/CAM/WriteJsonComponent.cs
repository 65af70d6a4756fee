/*
 * Writes a JSON text to a file when the Write input is true. The component has no outputs and does
 * not check the path or the text, so its only effect is the file written.
 */
using Grasshopper.Kernel;
using System;
using System.IO;

namespace ValneRen.Components.CAM
{
    public class WriteJsonComponent : GH_Component
    {
        public WriteJsonComponent() : base("WriteJson", "WriteJson", "", "TalvidorTools", "Json") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Json", "Json", "", GH_ParamAccess.item);
            pManager.AddTextParameter("SavePath", "SavePath", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Write", "Write", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var json = "";
            var savePath = "";
            var write = false;
            DA.GetData("Json", ref json);
            DA.GetData("SavePath", ref savePath);
            DA.GetData("Write", ref write);

            // While Write is false nothing touches the disk, so a path can be typed in before any
            // file is written.
            if(!write)
            {
                return;
            }

            // File.WriteAllText creates the file or replaces an existing one, and any I/O error is
            // not caught here.
            File.WriteAllText(savePath, json);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.WriteJson;

        public override Guid ComponentGuid => new Guid("16F3505A-B8FD-41A2-AA3A-F591C4E89113");
    }
}
