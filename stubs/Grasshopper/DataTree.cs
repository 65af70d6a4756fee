// Stand-in for Grasshopper SDK: DataTree<T>, data in branches addressed by GH_Path.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace Grasshopper
{
    /// <summary>Branches kept sorted by path; each branch is a list of items.</summary>
    public class DataTree<T> : IGH_DataTree, IDataTreeBranches
    {
        private readonly SortedDictionary<GH_Path, List<T>> _branches = new SortedDictionary<GH_Path, List<T>>();

        public DataTree()
        {
        }

        /// <summary>Appends data to the branch at path, creating the branch when missing.</summary>
        public void Add(T data, GH_Path path)
        {
            EnsurePath(path).Add(data);
        }

        public IList<GH_Path> Paths => _branches.Keys.ToList();

        /// <summary>The branch at path (the live list), or null when there is none.</summary>
        public List<T> Branch(GH_Path path)
        {
            return _branches.TryGetValue(path, out var branch) ? branch : null;
        }

        internal List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var branch))
            {
                branch = new List<T>();
                _branches.Add(path, branch);
            }
            return branch;
        }

        IEnumerable<KeyValuePair<GH_Path, IList>> IDataTreeBranches.Branches()
        {
            return _branches.Select(kv => new KeyValuePair<GH_Path, IList>(kv.Key, kv.Value));
        }
    }
}
