/*
 * Sends a JSON text with TalvidorSender when the Send input is true. The component has no outputs,
 * so its only effect is the call to Send.
 */
using VelleNor.CAM.Senders;
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace ValneRen.Components.CAM
{
    public class TalvidorSendComponent : GH_Component
    {
        public TalvidorSendComponent() : base("TalvidorSend", "TalvidorSend", "", "TalvidorTools", "CAM") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Json", "Json", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Send", "Send", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var json = "";
            var send = false;
            DA.GetData("Json", ref json);
            DA.GetData("Send", ref send);

            // With Send false or unconnected nothing is sent, and the Json input is not checked.
            if(!send)
            {
                return;
            }

            // A new sender is made on each solve, so any recompute while Send is true calls Send
            // again.
            var sender = new TalvidorSender();

            sender.Send(json);
        }

        protected override Bitmap Icon => Properties.Resources.TalvidorSend;

        public override Guid ComponentGuid => new Guid("C4E10EDE-1E26-4DEE-911D-7D8FEBD3A752");
    }
}
