// Stand-in for the Grasshopper host: the IGH_DataAccess handed to SolveInstance for one iteration of a solve.
using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Host
{
    internal sealed class DataAccess : IGH_DataAccess
    {
        private static readonly GH_Path Root = new GH_Path(0);
        private readonly GH_Component _component;
        private readonly int _iteration;

        public DataAccess(GH_Component component, int iteration)
        {
            _component = component;
            _iteration = iteration;
        }

        private IGH_Param Find(List<IGH_Param> list, string name, string what)
        {
            var param = GH_Component.FindParam(list, name);
            if (param == null)
                _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{what} parameter '{name}' does not exist");
            return param;
        }

        public bool GetData<T>(string name, ref T destination)
        {
            var param = Find(_component.Params.Input, name, "Input");
            if (param == null) return false;
            var host = (IHostParam)param;
            var data = host.Data.Collected;
            if (data.Count == 0) return false;
            var goo = data[Math.Min(_iteration, data.Count - 1)];
            if (goo == null) return false;
            if (host.TryRead(goo, ref destination)) return true;
            _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid cast: {goo.TypeName} » {typeof(T).Name}");
            return false;
        }

        public bool GetDataList<T>(string name, List<T> list)
        {
            if (list == null) return false;
            var param = Find(_component.Params.Input, name, "Input");
            if (param == null) return false;
            var host = (IHostParam)param;
            var data = host.Data.Collected;
            // This takes every collected item and ignores _iteration, and Collect has already
            // merged all wired branches into one flat list, whereas Grasshopper hands a list input
            // one branch per iteration.
            foreach (var goo in data)
            {
                if (goo == null)
                {
                    list.Add(default(T));
                    continue;
                }
                var item = default(T);
                if (host.TryRead(goo, ref item))
                    list.Add(item);
                else
                    _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid cast: {goo.TypeName} » {typeof(T).Name}");
            }
            return data.Count > 0;
        }

        private bool Wrap(IGH_Param param, object value, out IGH_Goo goo)
        {
            if (((IHostParam)param).TryToGoo(value, out goo)) return true;
            _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                $"Data conversion failed from {Conversion.TypeNameOf(value)} to {((IHostParam)param).KindName}");
            return false;
        }

        public bool SetData(string paramName, object data)
        {
            var param = Find(_component.Params.Output, paramName, "Output");
            if (param == null) return false;
            if (!Wrap(param, data, out var goo)) return false;
            ((IHostParam)param).Data.Branch(Root).Add(goo);
            return true;
        }

        public bool SetDataList(string paramName, IEnumerable data)
        {
            if (data == null) return false;
            var param = Find(_component.Params.Output, paramName, "Output");
            if (param == null) return false;
            var branch = ((IHostParam)param).Data.Branch(Root);
            var ok = true;
            foreach (var value in data)
            {
                if (Wrap(param, value, out var goo)) branch.Add(goo);
                else ok = false;
            }
            return ok;
        }

        public bool SetDataTree(int paramIndex, IGH_DataTree tree)
        {
            var outputs = _component.Params.Output;
            if (paramIndex < 0 || paramIndex >= outputs.Count)
            {
                _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Output parameter index {paramIndex} does not exist");
                return false;
            }
            if (!(tree is IDataTreeBranches branches)) return false;
            var param = outputs[paramIndex];
            var data = ((IHostParam)param).Data;
            var ok = true;
            foreach (var pair in branches.Branches())
            {
                var branch = data.Branch(pair.Key);
                foreach (var value in pair.Value)
                {
                    if (Wrap(param, value, out var goo)) branch.Add(goo);
                    else ok = false;
                }
            }
            return ok;
        }
    }
}
