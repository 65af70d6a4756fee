// Stand-in for the Grasshopper host: the data a parameter holds (own values, default, wires, collected input, output branches).
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Host
{
    /// <summary>Host side of a parameter: conversion into and out of its goo, and its data.</summary>
    internal interface IHostParam
    {
        ParamData Data { get; }
        /// <summary>Wraps a value (plain or goo) in this parameter's goo; false when it cannot.</summary>
        bool TryToGoo(object value, out IGH_Goo goo);
        /// <summary>Reads a goo of this parameter as a Q.</summary>
        bool TryRead<Q>(IGH_Goo goo, ref Q target);
        /// <summary>Name of the parameter's kind for messages.</summary>
        string KindName { get; }
    }

    internal sealed class ParamData
    {
        /// <summary>Values given with SetInput.</summary>
        public List<IGH_Goo> Own = new List<IGH_Goo>();
        /// <summary>Default given at registration; null when none.</summary>
        public List<IGH_Goo> Default;
        /// <summary>The outputs (of other components) wired into this input.</summary>
        public List<IGH_Param> Wires = new List<IGH_Param>();
        /// <summary>Input data collected for the current solve.</summary>
        public List<IGH_Goo> Collected = new List<IGH_Goo>();

        /// <summary>Output data, by branch.</summary>
        public SortedDictionary<GH_Path, List<IGH_Goo>> Branches = new SortedDictionary<GH_Path, List<IGH_Goo>>();

        public List<IGH_Goo> Branch(GH_Path path)
        {
            if (!Branches.TryGetValue(path, out var branch))
            {
                branch = new List<IGH_Goo>();
                Branches.Add(path, branch);
            }
            return branch;
        }

        public IEnumerable<IGH_Goo> AllOutput() => Branches.Values.SelectMany(b => b);
    }
}
