// Stand-in for Grasshopper SDK: GH_Component with its param managers, plus the host's side of a component (SetInput, Connect, Solve, Output...).
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Host;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>The inputs and outputs of a component.</summary>
    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    /// <summary>
    /// A component. Its constructor registers its inputs and outputs; the host then gives inputs
    /// data (SetInput) or wires them (Connect), solves (Solve) and reads outputs and messages.
    /// </summary>
    public abstract class GH_Component : GH_DocumentObject
    {
        private readonly Dictionary<GH_RuntimeMessageLevel, List<string>> _messages = new Dictionary<GH_RuntimeMessageLevel, List<string>>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name)
        {
            Params = new GH_ComponentParamServer();
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <summary>Records a message at a level; the solve goes on.</summary>
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            if (!_messages.TryGetValue(level, out var list))
            {
                list = new List<string>();
                _messages.Add(level, list);
            }
            list.Add(text);
        }

        // ---------------- param managers ----------------

        /// <summary>Registers params; each one is appended to its list (Params.Input or Params.Output) at once.</summary>
        protected abstract class GH_ParamManager
        {
            private readonly List<IGH_Param> _params;

            private protected GH_ParamManager(List<IGH_Param> @params)
            {
                _params = @params;
            }

            public IGH_Param this[int index] => _params[index];

            private protected int Add(ParamKind kind, string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new BuiltInParam(kind, name, nickname, description, access));

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(ParamKind.Text, name, nickname, description, access);

            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(ParamKind.Brep, name, nickname, description, access);

            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(ParamKind.Curve, name, nickname, description, access);

            /// <summary>Adds the param with its own name and access.</summary>
            public int AddParameter(IGH_Param param)
            {
                Hosted(param);
                _params.Add(param);
                return _params.Count - 1;
            }

            /// <summary>Renames the param and sets its access, then adds it.</summary>
            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                if (param == null) throw new ArgumentNullException(nameof(param));
                param.Name = name;
                param.Access = access;
                return AddParameter(param);
            }
        }

        protected class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner.Params.Input)
            {
            }

            private int AddWithDefault(ParamKind kind, string name, string nickname, string description, GH_ParamAccess access, object @default)
            {
                var param = new BuiltInParam(kind, name, nickname, description, access);
                IHostParam host = param;
                if (!host.TryToGoo(@default, out var goo)) throw new ArgumentException($"Default {@default} does not fit {host.KindName}");
                host.Data.Default = new List<IGH_Goo> { goo };
                return AddParameter(param);
            }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(ParamKind.Boolean, name, nickname, description, access);

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default)
                => AddWithDefault(ParamKind.Boolean, name, nickname, description, access, @default);

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(ParamKind.Integer, name, nickname, description, access);

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default)
                => AddWithDefault(ParamKind.Integer, name, nickname, description, access, @default);

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default)
                => AddWithDefault(ParamKind.Number, name, nickname, description, access, @default);

            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(ParamKind.Point, name, nickname, description, access);

            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, Point3d @default)
                => AddWithDefault(ParamKind.Point, name, nickname, description, access, @default);

            public int AddRectangleParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(ParamKind.Rectangle, name, nickname, description, access);
        }

        protected class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner.Params.Output)
            {
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(ParamKind.Generic, name, nickname, description, access);

            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(ParamKind.Geometry, name, nickname, description, access);
        }

        private static IHostParam Hosted(IGH_Param param)
        {
            if (param == null) throw new ArgumentNullException(nameof(param));
            if (!(param is IHostParam host)) throw new ArgumentException($"{param.GetType().Name} is not a GH_Param<T>");
            return host;
        }

        // ---------------- host side ----------------

        /// <summary>The parameter named name, or null.</summary>
        internal static IGH_Param FindParam(List<IGH_Param> list, string name)
        {
            return list.FirstOrDefault(p => p.Name == name);
        }

        private IGH_Param Input(string name)
        {
            return FindParam(Params.Input, name) ?? throw new ArgumentException($"{Name} has no input named '{name}'", nameof(name));
        }

        private IGH_Param OutputParam(string name)
        {
            return FindParam(Params.Output, name) ?? throw new ArgumentException($"{Name} has no output named '{name}'", nameof(name));
        }

        /// <summary>
        /// Host: replaces the input's own data with values (each wrapped in the input's goo now);
        /// no values clears it, so the registration default (if any) applies again.
        /// A wired input takes its wires' data instead of its own data.
        /// </summary>
        public void SetInput(string inputName, params object[] values)
        {
            var param = Input(inputName);
            var host = Hosted(param);
            var goos = new List<IGH_Goo>();
            foreach (var value in values ?? new object[] { null })
            {
                if (!host.TryToGoo(value, out var goo))
                    throw new ArgumentException($"Data conversion failed from {Conversion.TypeNameOf(value)} to {host.KindName} (input '{inputName}' of {Name})");
                goos.Add(goo);
            }
            host.Data.Own = goos;
        }

        /// <summary>Host: wires the input to source's output; at each Solve the input takes that output's current data.</summary>
        public void Connect(string inputName, GH_Component source, string outputName)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            var host = Hosted(Input(inputName));
            var output = source.OutputParam(outputName);
            if (!host.Data.Wires.Contains(output))
                host.Data.Wires.Add(output);
        }

        /// <summary>
        /// Host: solves this component from its current inputs. Clears the previous outputs and
        /// messages; skips with a warning when a required input has no data; otherwise calls
        /// SolveInstance once per item of the longest item input (list inputs give all items).
        /// </summary>
        public void Solve()
        {
            _messages.Clear();
            foreach (var output in Params.Output) Hosted(output).Data.Branches.Clear();

            foreach (var input in Params.Input)
            {
                var host = Hosted(input);
                host.Data.Collected = Collect(input, host);
            }

            var skip = false;
            foreach (var input in Params.Input)
            {
                if (!input.Optional && Hosted(input).Data.Collected.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {input.Name} failed to collect data");
                    skip = true;
                }
            }
            if (skip) return;

            foreach (var output in Params.Output)
                if (output.Access != GH_ParamAccess.tree) Hosted(output).Data.Branch(new GH_Path(0));

            var iterations = 1;
            foreach (var input in Params.Input)
                if (input.Access == GH_ParamAccess.item)
                    iterations = Math.Max(iterations, Hosted(input).Data.Collected.Count);

            for (var i = 0; i < iterations; i++)
            {
                try
                {
                    SolveInstance(new DataAccess(this, i));
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Solution exception:{ex.Message}");
                    break;
                }
            }
        }

        private List<IGH_Goo> Collect(IGH_Param input, IHostParam host)
        {
            var data = new List<IGH_Goo>();
            if (host.Data.Wires.Count > 0)
            {
                foreach (var output in host.Data.Wires)
                {
                    foreach (var goo in Hosted(output).Data.AllOutput())
                    {
                        if (host.TryToGoo(goo, out var converted))
                            data.Add(converted);
                        else
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                                $"Data conversion failed from {Conversion.TypeNameOf(goo)} to {host.KindName} (input {input.Name})");
                    }
                }
            }
            else
            {
                data.AddRange(host.Data.Own);
            }
            if (data.Count == 0 && host.Data.Default != null) data.AddRange(host.Data.Default);
            return data;
        }

        /// <summary>Host: every value of the output after the last solve, goo unwrapped to its Value.</summary>
        public List<object> Output(string outputName)
        {
            return Hosted(OutputParam(outputName)).Data.AllOutput().Select(Conversion.Unwrap).ToList();
        }

        /// <summary>Host: the output's data by branch (list and item outputs: one branch {0}).</summary>
        public DataTree<object> OutputTree(string outputName)
        {
            var tree = new DataTree<object>();
            foreach (var pair in Hosted(OutputParam(outputName)).Data.Branches)
            {
                var branch = tree.EnsurePath(pair.Key);
                branch.AddRange(pair.Value.Select(Conversion.Unwrap));
            }
            return tree;
        }

        /// <summary>Host: the messages of the last solve at that level.</summary>
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            return _messages.TryGetValue(level, out var list) ? list.ToList() : new List<string>();
        }
    }
}
