/*
 * Wraps a Path so it can travel along Grasshopper wires. IsValid only requires a non-null value.
 * CastFrom takes a Path and otherwise defers to GH_Goo. CastTo hands out Value.Clone() for any
 * target type that a Path can be assigned to. Duplicate builds a new Path through the Path copy
 * constructor.
 */
using VelleNor.CAM.Models;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace ValneRen.Types
{
    public class GH_EPath : GH_Goo<Path>
    {
        public GH_EPath() { }
        public GH_EPath(Path internal_data) : base(internal_data) { }
        public GH_EPath(GH_EPath other) : base(other) { }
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
                return ("GH_EPath");
            }
        }
        public override string TypeDescription
        {
            get
            {
                return ("GH_Goo for Talvidor Path class");
            }
        }
        public override bool CastFrom(object source)
        {
            Path _path = source as Path;

            if (_path != null) // Is this a valid EPath?
            {
                // The incoming Path is stored by reference, not copied.
                Value = _path;
                return true;
            }
            return base.CastFrom(source);
        }
        public override bool CastTo<Q>(ref Q target)
        {
            target = default(Q);
            // This test also matches base types of Path, such as object.
            if (typeof(Q).IsAssignableFrom(typeof(Path)))
            {
                target = (Q)Value.Clone();
                return true;
            }
            return base.CastTo(ref target);
        }
        public override IGH_Goo Duplicate()
        {
            return new GH_EPath(new Path(Value)); // <- Make a deep copy of your data!
        }

        public override string ToString()
        {
            return Value.ToString();
        }

    }
}
