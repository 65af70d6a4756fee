/*
 * Wraps NestingParts so they can travel along Grasshopper wires. IsValid only requires a non-null
 * value. CastFrom takes a NestingParts and otherwise defers to GH_Goo. CastTo returns a clone for
 * any target type that NestingParts can be assigned to. Duplicate builds a new instance through
 * the NestingParts copy constructor.
 */
using VelleNor.CAM.Models;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace ValneRen.Types
{
    public class GH_NPath : GH_Goo<NestingParts>
    {
        public GH_NPath() { }
        public GH_NPath(NestingParts internal_data) : base(internal_data) { }
        public GH_NPath(GH_NPath other) : base(other) { }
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
                return ("GH_NPath");
            }
        }
        public override string TypeDescription
        {
            get
            {
                return ("GH_Goo for Talvidor NestingParts class");
            }
        }
        public override bool CastFrom(object source)
        {
            NestingParts _npath = source as NestingParts;

            if (_npath != null) // Is this a valid NestingParts?
            {
                // The incoming NestingParts is stored by reference, not copied.
                Value = _npath;
                return true;
            }
            return base.CastFrom(source);
        }
        public override bool CastTo<Q>(ref Q target)
        {
            target = default(Q);
            // The target receives a clone, so edits to it leave the wrapped NestingParts untouched.
            if (typeof(Q).IsAssignableFrom(typeof(NestingParts)))
            {
                target = (Q)Value.Clone();
                return true;
            }
            return base.CastTo(ref target);
        }
        public override IGH_Goo Duplicate()
        {
            // Duplicate uses the copy constructor, while CastTo uses Clone.
            return new GH_NPath(new NestingParts(Value)); // <- Make a deep copy of your data!
        }

        public override string ToString()
        {
            return Value.ToString();
        }

    }
}
