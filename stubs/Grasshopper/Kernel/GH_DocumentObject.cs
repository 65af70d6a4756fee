// Stand-in for Grasshopper SDK: GH_DocumentObject and IGH_InstanceDescription.
using System;
using System.Drawing;

namespace Grasshopper.Kernel
{
    /// <summary>The name of a document object (Grasshopper also keeps a nickname, a description and its
    /// place on the toolbar; nothing here reads them).</summary>
    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
    }

    /// <summary>Base of components and parameters.</summary>
    public abstract class GH_DocumentObject : IGH_InstanceDescription
    {
        protected GH_DocumentObject(string name)
        {
            Name = name;
        }

        protected GH_DocumentObject(IGH_InstanceDescription tag)
        {
            if (tag == null) throw new ArgumentNullException(nameof(tag));
            Name = tag.Name;
        }

        public string Name { get; set; }

        /// <summary>Identifies the object type in saved definitions.</summary>
        public abstract Guid ComponentGuid { get; }

        /// <summary>24x24 toolbar icon; none by default.</summary>
        protected virtual Bitmap Icon => null;
    }
}
