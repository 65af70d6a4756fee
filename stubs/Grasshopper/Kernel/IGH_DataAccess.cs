// Stand-in for Grasshopper SDK: IGH_DataAccess, what SolveInstance reads inputs and writes outputs through.
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel
{
    public interface IGH_DataAccess
    {
        /// <summary>The item of this solve; false (destination unchanged) when there is none.</summary>
        bool GetData<T>(string name, ref T destination);
        /// <summary>Appends every item of the input to list.</summary>
        bool GetDataList<T>(string name, List<T> list);
        bool SetData(string paramName, object data);
        bool SetDataList(string paramName, IEnumerable data);
        bool SetDataTree(int paramIndex, IGH_DataTree tree);
    }
}
