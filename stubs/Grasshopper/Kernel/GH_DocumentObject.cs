// Stand-in for Grasshopper SDK: GH_DocumentObject and IGH_InstanceDescription.
using System;
using System.Drawing;

namespace Grasshopper.Kernel
{
    /// <summary>Names and place on the toolbar of a document object.</summary>
    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
    }

    /// <summary>Base of components and parameters.</summary>
    public abstract class GH_DocumentObject : IGH_InstanceDescription
    {
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        protected GH_DocumentObject(IGH_InstanceDescription tag)
        {
            if (tag == null) throw new ArgumentNullException(nameof(tag));
            Name = tag.Name;
            NickName = tag.NickName;
            Description = tag.Description;
            Category = tag.Category;
            SubCategory = tag.SubCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }

        /// <summary>Identifies the object type in saved definitions.</summary>
        public abstract Guid ComponentGuid { get; }

        /// <summary>24x24 toolbar icon; none by default.</summary>
        protected virtual Bitmap Icon => null;

        public override string ToString() => Name;
    }
}
