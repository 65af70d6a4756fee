// Stand-in for Grasshopper SDK: GH_Canvas (the canvas control; here an empty object the host hands to CanvasCreated).
namespace Grasshopper.GUI.Canvas
{
    public class GH_Canvas
    {
    }
}
