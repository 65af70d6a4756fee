// Stand-in for the Grasshopper host: the built-in parameter kinds (integer, number, text, boolean, point, rectangle, curve, brep, geometry, generic).
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Host
{
    internal enum ParamKind
    {
        Integer,
        Number,
        Text,
        Boolean,
        Point,
        Rectangle,
        Curve,
        Brep,
        Geometry,
        Generic,
    }

    /// <summary>
    /// A built-in parameter: a Brep kind holds GH_Brep (the same Brep object); geometry and generic
    /// hold whatever goo or object they are given (a Brep as GH_Brep); the other kinds hold their
    /// plain value, converted to the kind (an int given to a number becomes a double...).
    /// </summary>
    internal sealed class BuiltInParam : GH_Param<IGH_Goo>
    {
        private readonly ParamKind _kind;

        public BuiltInParam(ParamKind kind, string name, string nickname, string description, GH_ParamAccess access)
            : base(name, nickname, description, "Params", "Primitive", access)
        {
            _kind = kind;
        }

        public override Guid ComponentGuid => new Guid((int)_kind + 1, 0x4748, 0x5354, 0, 0, 0, 0, 0, 0, 0, 0);

        internal override string KindName => _kind.ToString();

        private Type TargetType
        {
            get
            {
                switch (_kind)
                {
                    case ParamKind.Integer: return typeof(int);
                    case ParamKind.Number: return typeof(double);
                    case ParamKind.Text: return typeof(string);
                    case ParamKind.Boolean: return typeof(bool);
                    case ParamKind.Point: return typeof(Point3d);
                    case ParamKind.Rectangle: return typeof(Rectangle3d);
                    case ParamKind.Curve: return typeof(Curve);
                    case ParamKind.Brep: return typeof(Brep);
                    default: return typeof(object);
                }
            }
        }

        internal override bool TryToGoo(object value, out IGH_Goo goo)
        {
            goo = null;
            if (value == null) return true;
            if (_kind == ParamKind.Geometry || _kind == ParamKind.Generic)
            {
                goo = Conversion.ToBuiltInGoo(value);
                return true;
            }
            var plain = value is IGH_Goo g ? Conversion.Unwrap(g) : value;
            if (plain == null) return true;
            if (Conversion.TryConvert(plain, TargetType, out var converted))
            {
                goo = Conversion.ToBuiltInGoo(converted);
                return true;
            }
            return false;
        }
    }
}
