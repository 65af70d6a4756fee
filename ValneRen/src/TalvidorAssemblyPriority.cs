/*
 * Grasshopper calls PriorityLoad before loading components. It subscribes to canvas creation and
 * lets loading proceed. The handler then unsubscribes itself, so it runs only once.
 */
using Grasshopper;
using Grasshopper.Kernel;

namespace ValneRen
{
    public class TalvidorAssemblyPriority : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            Instances.CanvasCreated += new Instances.CanvasCreatedEventHandler(Instances_CanvasCreated);
            return GH_LoadingInstruction.Proceed;
        }

        private void Instances_CanvasCreated(Grasshopper.GUI.Canvas.GH_Canvas canvas)
        {
            Instances.CanvasCreated -= new Instances.CanvasCreatedEventHandler(Instances_CanvasCreated);
        }
    }
}
