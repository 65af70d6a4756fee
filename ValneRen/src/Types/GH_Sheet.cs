/*
 * Wraps a Sheet so it can travel along Grasshopper wires. IsValid only requires a non-null value.
 * CastFrom takes a Sheet and otherwise defers to GH_Goo. CastTo returns Value.Clone() for any
 * target type that a Sheet can be assigned to. Duplicate builds a new Sheet through its copy
 * constructor.
 */
using VelleNor.CAM.Models;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace ValneRen.Types
{
    public class GH_Sheet : GH_Goo<Sheet>
    {
        public GH_Sheet() { }
        public GH_Sheet(Sheet internal_data) : base(internal_data) { }
        public GH_Sheet(GH_Sheet other) : base(other) { }
        public override bool IsValid
        {
            get
            {
                if (Value == null) return false;
                return true;
            }
        }
        public override string TypeName
        {
            get
            {
                return ("GH_Sheet");
            }
        }
        public override string TypeDescription
        {
            get
            {
                return ("GH_Goo for Talvidor Sheet class");
            }
        }
        public override bool CastFrom(object source)
        {
            Sheet _Sheet = source as Sheet;

            if (_Sheet != null) // Is this a valid Sheet?
            {
                // The incoming Sheet is stored by reference, not copied.
                Value = _Sheet;
                return true;
            }
            return base.CastFrom(source);
        }
        public override bool CastTo<Q>(ref Q target)
        {
            target = default(Q);
            // This test also matches base types of Sheet, such as object.
            if (typeof(Q).IsAssignableFrom(typeof(Sheet)))
            {
                target = (Q)Value.Clone();
                return true;
            }
            return base.CastTo(ref target);
        }
        public override IGH_Goo Duplicate()
        {
            return new GH_Sheet(new Sheet(Value)); // <- Make a deep copy of your data!
        }

        public override string ToString()
        {
            return Value.ToString();
        }

    }
}
