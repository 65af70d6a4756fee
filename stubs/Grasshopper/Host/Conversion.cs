// Stand-in for the Grasshopper host: how plain values are converted between parameter kinds.
using System;
using System.Globalization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Host
{
    internal static class Conversion
    {
        /// <summary>The value a goo wraps (null for a null goo).</summary>
        public static object Unwrap(IGH_Goo goo)
        {
            if (goo == null) return null;
            if (goo is IBoxedGoo boxed) return boxed.BoxedValue;
            object value = null;
            return goo.CastTo(ref value) ? value : goo;
        }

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

        /// <summary>Converts a plain value to type t (numbers, text, booleans, curves from rectangles).</summary>
        public static bool TryConvert(object value, Type t, out object result)
        {
            result = null;
            if (value == null) return false;
            if (t.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(int))
            {
                if (TryNumber(value, out var d) && !double.IsNaN(d) && !double.IsInfinity(d) && Math.Abs(d) <= int.MaxValue)
                {
                    result = (int)Math.Round(d, MidpointRounding.AwayFromZero);
                    return true;
                }
                return false;
            }
            if (t == typeof(double))
            {
                if (TryNumber(value, out var d))
                {
                    result = d;
                    return true;
                }
                return false;
            }
            if (t == typeof(string))
            {
                result = value is IFormattable f ? f.ToString(null, inv) : value.ToString();
                return true;
            }
            if (t == typeof(bool))
            {
                if (value is string s)
                {
                    if (bool.TryParse(s.Trim(), out var b))
                    {
                        result = b;
                        return true;
                    }
                    if (TryNumber(s, out var sd))
                    {
                        result = sd != 0;
                        return true;
                    }
                    return false;
                }
                if (TryNumber(value, out var d))
                {
                    result = d != 0;
                    return true;
                }
                return false;
            }
            if (t.IsAssignableFrom(typeof(NurbsCurve)))
            {
                if (value is Rectangle3d rectangle)
                {
                    result = rectangle.ToNurbsCurve();
                    return true;
                }
                if (value is Polyline polyline)
                {
                    result = polyline.ToNurbsCurve();
                    return true;
                }
            }
            return false;
        }

        private static bool TryNumber(object value, out double number)
        {
            number = 0;
            switch (value)
            {
                case bool b:
                    number = b ? 1 : 0;
                    return true;
                case string s:
                    return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                case int _:
                case long _:
                case short _:
                case byte _:
                case float _:
                case double _:
                case decimal _:
                case uint _:
                case ulong _:
                case ushort _:
                case sbyte _:
                    number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    return true;
                default:
                    return false;
            }
        }
    }
}
