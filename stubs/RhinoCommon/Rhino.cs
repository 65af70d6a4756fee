// Part of the stand-in of RhinoCommon (Rhino's SDK) for this plug-in: namespaces Rhino and Rhino.UI.
using System;

namespace Rhino
{
    /// <summary>The open model: carries its tolerance settings.</summary>
    public class RhinoDoc
    {
        private static readonly RhinoDoc _active = new RhinoDoc(0.001, 1.0);

        internal RhinoDoc(double absoluteTolerance, double angleToleranceDegrees)
        {
            ModelAbsoluteTolerance = absoluteTolerance;
            ModelAngleToleranceRadians = RhinoMath.ToRadians(angleToleranceDegrees);
        }

        /// <summary>The active document (a model with the usual units settings: 0.001 and 1°).</summary>
        public static RhinoDoc ActiveDoc
        {
            get { return _active; }
        }

        public double ModelAbsoluteTolerance { get; }

        public double ModelAngleToleranceRadians { get; }
    }

    public static class RhinoMath
    {
        /// <summary>The value Rhino uses for "not set".</summary>
        internal const double UnsetValue = -1.23432101234321e+308;

        internal static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        /// <summary>False for NaN, infinities and the unset value.</summary>
        public static bool IsValidDouble(double x)
        {
            return !double.IsNaN(x) && !double.IsInfinity(x) && x != UnsetValue;
        }
    }

    public static class RhinoApp
    {
        /// <summary>Command-line text: written to standard output.</summary>
        public static void WriteLine(string message)
        {
            try { Console.Out.WriteLine(message); } catch { }
        }
    }
}

namespace Rhino.UI
{
    public enum ShowMessageResult
    {
        OK = 1,
    }

    /// <summary>Message boxes: no window here, the text goes to standard output.</summary>
    public static class Dialogs
    {
        public static ShowMessageResult ShowMessage(string message, string title)
        {
            try { Console.Out.WriteLine(title + ": " + message); } catch { }
            return ShowMessageResult.OK;
        }

        public static void ShowTextDialog(string message, string title)
        {
            try { Console.Out.WriteLine(title + ": " + message); } catch { }
        }
    }
}
