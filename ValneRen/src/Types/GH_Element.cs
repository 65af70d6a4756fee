/*
 * Wraps an IElement so it can travel along Grasshopper wires. CastFrom keeps an incoming IElement
 * as is, wraps a Brep that arrives as a GH_Brep in a new BrepElement, and otherwise defers to
 * GH_Goo. CastTo and Duplicate both rely on IElement.Clone for the object they hand out.
 */
using VelleNor.CAM.Elements;
using VelleNor.CAM.Models;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using Plane = Rhino.Geometry.Plane;

namespace ValneRen.Types
{
    public class GH_Element : GH_Goo<IElement>
    {
        public GH_Element() { }
        public GH_Element(IElement internal_data) : base(internal_data) { }
        public GH_Element(GH_Element other) : base(other) { }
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
                return ("GH_Element");
            }
        }
        public override string TypeDescription
        {
            get
            {
                return ("GH_Goo for Talvidor Element class");
            }
        }
        public override bool CastFrom(object source)
        {
            IElement element = source as IElement;

            if (element != null) // Is this a valid Element?
            {
                // The incoming element is stored by reference, not copied.
                Value = element;
                return true;
            }

            // Only a GH_Brep wrapper matches here; a bare Brep object does not.
            GH_Brep brep = source as GH_Brep;
            if (brep != null) // Is this a valid Brep?
            {
                Value = new BrepElement(brep.Value);
                return true;
            }



            return base.CastFrom(source);
        }
        public override bool CastTo<Q>(ref Q target)
        {
            target = default(Q);
            // IElement is ICloneable, so every element hands out a clone.
            if (typeof(Q).IsAssignableFrom(typeof(IElement)))
            {
                target = (Q)Value.Clone();
                return true;
            }
            return base.CastTo(ref target);
        }
        public override IGH_Goo Duplicate()
        {
            // If Clone returns something that is not an IElement, the as cast gives null and the
            // duplicate is invalid.
            return new GH_Element(Value.Clone() as IElement);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

    }
}
