// Stand-in for Grasshopper SDK: GH_Path (branch address in a data tree) and IGH_DataTree.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Grasshopper.Kernel.Data
{
    /// <summary>Branch address such as {0;1}; trees key their sorted branches by it (CompareTo).</summary>
    public sealed class GH_Path : IComparable<GH_Path>
    {
        private readonly int[] _indices;

        public GH_Path(params int[] indices)
        {
            _indices = indices == null ? new int[0] : (int[])indices.Clone();
        }

        public int[] Indices => (int[])_indices.Clone();

        public int CompareTo(GH_Path other)
        {
            if (other == null) return 1;
            var n = Math.Min(_indices.Length, other._indices.Length);
            for (var i = 0; i < n; i++)
            {
                var c = _indices[i].CompareTo(other._indices[i]);
                if (c != 0) return c;
            }
            return _indices.Length.CompareTo(other._indices.Length);
        }
    }

    /// <summary>A tree of data, as SetDataTree takes it.</summary>
    public interface IGH_DataTree
    {
    }

    /// <summary>Host side: the branches of a tree, whatever its item type.</summary>
    internal interface IDataTreeBranches
    {
        IEnumerable<KeyValuePair<GH_Path, IList>> Branches();
    }
}
