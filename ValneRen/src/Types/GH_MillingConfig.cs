/*
 * Wraps a MillingConfig so it can travel along Grasshopper wires. IsValid only requires a non-null
 * value. CastFrom takes a MillingConfig and otherwise defers to GH_Goo. CastTo returns
 * Value.Clone() for any target type that a MillingConfig can be assigned to. Duplicate copies
 * through the MillingConfig copy constructor.
 */
using VelleNor.CAM.Models;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace ValneRen.Types
{
    public class GH_MillingConfig : GH_Goo<MillingConfig>
    {
        public GH_MillingConfig() { }
        public GH_MillingConfig(MillingConfig internal_data) : base(internal_data) { }
        public GH_MillingConfig(GH_MillingConfig other) : base(other) { }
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
                return ("GH_MillingConfig");
            }
        }
        public override string TypeDescription
        {
            get
            {
                return ("GH_Goo for Talvidor MillingConfig class");
            }
        }
        public override bool CastFrom(object source)
        {
            MillingConfig config = source as MillingConfig;

            if (config != null) // Is this a valid MillingConfig?
            {
                // The incoming config is stored by reference, not copied.
                Value = config;
                return true;
            }
            return base.CastFrom(source);
        }
        public override bool CastTo<Q>(ref Q target)
        {
            target = default(Q);
            // This test also matches base types of MillingConfig, such as object.
            if (typeof(Q).IsAssignableFrom(typeof(MillingConfig)))
            {
                target = (Q)Value.Clone();
                return true;
            }
            return base.CastTo(ref target);
        }
        public override IGH_Goo Duplicate()
        {
            return new GH_MillingConfig(new MillingConfig(Value)); // <- Make a deep copy of your data!
        }

        public override string ToString()
        {
            return Value.ToString();
        }

    }
}
