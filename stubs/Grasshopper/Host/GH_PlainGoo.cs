// Stand-in for the Grasshopper host: the goo built-in parameters (integer, number, text, ...) hold their plain value in.
using Grasshopper.Kernel.Types;

namespace Grasshopper.Host
{
    internal sealed class GH_PlainGoo : GH_Goo<object>
    {
        public GH_PlainGoo(object value) : base(value)
        {
        }

        public override bool IsValid => Value != null;
        public override string TypeName => Value == null ? "Null" : Value.GetType().Name;
        public override string TypeDescription => "Plain value held by a built-in parameter";
        public override IGH_Goo Duplicate() => new GH_PlainGoo(Value);
    }
}
