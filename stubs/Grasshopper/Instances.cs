// Stand-in for Grasshopper SDK: Instances (CanvasCreated), plus the host's plug-in loading (LoadPlugin, CreateComponent).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);

        /// <summary>Raised when the main canvas is created (once per LoadPlugin here).</summary>
        public static event CanvasCreatedEventHandler CanvasCreated;

        private static readonly object Gate = new object();
        private static readonly Dictionary<string, Type> Components = new Dictionary<string, Type>();
        private static readonly List<string> LoadErrors = new List<string>();

        /// <summary>
        /// Host: loads a plug-in assembly: finds its GH_AssemblyInfo (error if none), runs each
        /// GH_AssemblyPriority.PriorityLoad, raises CanvasCreated once with a new canvas, and records
        /// its components by Name for CreateComponent.
        /// </summary>
        public static GH_AssemblyInfo LoadPlugin(Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException(nameof(assembly));
            lock (Gate)
            {
                var types = LoadableTypes(assembly).Where(t => t.IsClass && !t.IsAbstract).ToList();
                var infoType = types.FirstOrDefault(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t))
                    ?? throw new InvalidOperationException($"{assembly.GetName().Name} has no GH_AssemblyInfo subclass");
                var info = (GH_AssemblyInfo)Activator.CreateInstance(infoType);

                foreach (var t in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
                    ((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad();

                CanvasCreated?.Invoke(new GH_Canvas());

                foreach (var t in types.Where(t => typeof(GH_Component).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
                {
                    try
                    {
                        var component = (GH_Component)Activator.CreateInstance(t);
                        Components[component.Name] = t;
                    }
                    catch (TargetInvocationException ex)
                    {
                        LoadErrors.Add($"{t.FullName}: {ex.InnerException?.Message ?? ex.Message}");
                    }
                }
                return info;
            }
        }

        /// <summary>Host: a new instance of the loaded component whose Name is name.</summary>
        public static GH_Component CreateComponent(string name)
        {
            Type type;
            lock (Gate)
            {
                if (!Components.TryGetValue(name ?? "", out type))
                {
                    var errors = LoadErrors.Count > 0 ? " Load errors: " + string.Join("; ", LoadErrors) : "";
                    throw new ArgumentException($"No loaded component is named '{name}'.{errors}", nameof(name));
                }
            }
            return (GH_Component)Activator.CreateInstance(type);
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
