// Stand-in for Grasshopper SDK: GH_Brep, the goo a Brep parameter carries.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>Holds a Brep by reference (the same object, not a copy).</summary>
    public class GH_Brep : GH_Goo<Brep>
    {
        public GH_Brep(Brep brep) : base(brep)
        {
        }

        public override bool IsValid => Value != null;
        public override string TypeName => "Brep";
        public override string TypeDescription => "Boundary representation";

        public override IGH_Goo Duplicate() => new GH_Brep(Value?.DuplicateBrep());
    }
}
