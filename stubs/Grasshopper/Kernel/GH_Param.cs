// Stand-in for Grasshopper SDK: IGH_Param and GH_Param<T> (plus the host's handling of a parameter's goo).
using System;
using Grasshopper.Host;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>An input or output of a component.</summary>
    public interface IGH_Param : IGH_InstanceDescription
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
    }

    /// <summary>A parameter whose values are held as T goo.</summary>
    public abstract class GH_Param<T> : GH_DocumentObject, IGH_Param, IHostParam where T : class, IGH_Goo
    {
        private readonly ParamData _data = new ParamData();

        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
            : base(name)
        {
            Access = access;
        }

        protected GH_Param(IGH_InstanceDescription tag) : this(tag, GH_ParamAccess.item)
        {
        }

        protected GH_Param(IGH_InstanceDescription tag, GH_ParamAccess access) : base(tag)
        {
            Access = access;
        }

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }

        // ---- host side ----

        ParamData IHostParam.Data => _data;

        string IHostParam.KindName => KindName;
        internal virtual string KindName => typeof(T).Name;

        bool IHostParam.TryToGoo(object value, out IGH_Goo goo) => TryToGoo(value, out goo);

        /// <summary>
        /// A goo of type T is taken as it is; anything else goes to a new T's CastFrom, first as given,
        /// then (for a goo) as its wrapped value or (for a plain value) wrapped as a built-in goo.
        /// </summary>
        internal virtual bool TryToGoo(object value, out IGH_Goo goo)
        {
            goo = null;
            if (value == null) return true;
            if (value is T same)
            {
                goo = same;
                return true;
            }
            var fresh = (T)Activator.CreateInstance(typeof(T));
            if (fresh.CastFrom(value) || fresh.CastFrom(value is IGH_Goo g ? Conversion.Unwrap(g) : Conversion.ToBuiltInGoo(value)))
            {
                goo = fresh;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reading: the goo's CastTo decides, and failing that its wrapped value is converted.
        /// </summary>
        bool IHostParam.TryRead<Q>(IGH_Goo goo, ref Q target)
        {
            var tmp = target;
            if (goo.CastTo(ref tmp))
            {
                target = tmp;
                return true;
            }
            if (Conversion.TryConvert(Conversion.Unwrap(goo), typeof(Q), out var value))
            {
                target = (Q)value;
                return true;
            }
            return false;
        }
    }
}
