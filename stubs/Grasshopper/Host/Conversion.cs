// Stand-in for the Grasshopper host: how plain values are converted between parameter kinds.
using System;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Host
{
    internal static class Conversion
    {
        /// <summary>The value a goo wraps (null for a null goo). Every goo here is a GH_Goo&lt;T&gt;, so an IBoxedGoo.</summary>
        public static object Unwrap(IGH_Goo goo) => ((IBoxedGoo)goo)?.BoxedValue;

        /// <summary>Name of a value's type for messages.</summary>
        public static string TypeNameOf(object value)
        {
            if (value == null) return "Null";
            if (value is IGH_Goo goo) return goo.TypeName;
            return value.GetType().Name;
        }

        /// <summary>Wraps a value the way a built-in parameter does: a goo as it is, a Brep as GH_Brep, anything else as GH_PlainGoo.</summary>
        public static IGH_Goo ToBuiltInGoo(object value)
        {
            if (value == null) return null;
            if (value is IGH_Goo goo) return goo;
            if (value is Brep brep) return new GH_Brep(brep);
            return new GH_PlainGoo(value);
        }

        /// <summary>Converts a plain value to type t: a t as it is, an int or a double to the other (rounded to the nearest int).</summary>
        public static bool TryConvert(object value, Type t, out object result)
        {
            result = null;
            if (value == null) return false;
            if (t.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }
            double d;
            if (value is int i) d = i;
            else if (value is double x) d = x;
            else return false;
            if (t == typeof(double))
            {
                result = d;
                return true;
            }
            if (t == typeof(int) && Math.Abs(d) <= int.MaxValue)
            {
                result = (int)Math.Round(d, MidpointRounding.AwayFromZero);
                return true;
            }
            return false;
        }
    }
}
