// Stand-in for Grasshopper SDK: IGH_Goo and GH_Goo<T> (the wrappers values travel in).
namespace Grasshopper.Kernel.Types
{
    /// <summary>A value wrapped for a parameter (the members the host calls).</summary>
    public interface IGH_Goo
    {
        string TypeName { get; }
        bool CastFrom(object source);
        bool CastTo<Q>(ref Q target);
    }

    /// <summary>Host side: the wrapped value, whatever T is.</summary>
    internal interface IBoxedGoo
    {
        object BoxedValue { get; }
    }

    /// <summary>Goo holding one value of type T.</summary>
    public abstract class GH_Goo<T> : IGH_Goo, IBoxedGoo
    {
        protected GH_Goo()
        {
        }

        protected GH_Goo(T internal_data)
        {
            Value = internal_data;
        }

        protected GH_Goo(GH_Goo<T> other)
        {
            if (other != null) Value = other.Value;
        }

        public virtual T Value { get; set; }

        public abstract bool IsValid { get; }
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();

        /// <summary>Refuses: the project's goo types take their own values before they call this.</summary>
        public virtual bool CastFrom(object source) => false;

        /// <summary>Gives Value when it is a Q; anything else is refused.</summary>
        public virtual bool CastTo<Q>(ref Q target)
        {
            if (Value is Q value)
            {
                target = value;
                return true;
            }
            return false;
        }

        object IBoxedGoo.BoxedValue => Value;
    }
}
