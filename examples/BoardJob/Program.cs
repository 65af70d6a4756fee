// Example host: plays Grasshopper's part for one board job (MillingConfig -> Element -> Sheet -> EPath -> PathJsonSerializer -> WriteJson).
using System;
using System.Collections.Generic;
using System.Globalization;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace BoardJob
{
    public static class Program
    {
        /// <summary>
        /// Builds a board of the given size, wires six plug-in components into a chain, solves them
        /// in turn and prints their messages; it returns 2 on a wrong argument count and 0
        /// otherwise.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: BoardJob.exe <width> <depth> <thickness> <output.json>");
                return 2;
            }
            // The invariant culture makes "12.5" parse the same under any machine locale; a
            // malformed number throws FormatException here, before the plug-in is loaded.
            var inv = CultureInfo.InvariantCulture;
            var width = double.Parse(args[0], inv);
            var depth = double.Parse(args[1], inv);
            var thickness = double.Parse(args[2], inv);
            var output = args[3];

            // This must run before any CreateComponent, because LoadPlugin records the assembly's
            // components by Name and CreateComponent throws for a name it has not recorded.
            Instances.LoadPlugin(typeof(ValneRen.ValneRenInfo).Assembly);
            var board = Board(width, depth, thickness);

            var milling = Instances.CreateComponent("MillingConfig");
            milling.SetInput("Id", 1);

            var element = Instances.CreateComponent("Element");
            element.SetInput("Brep", board);

            var sheet = Instances.CreateComponent("Sheet");
            sheet.SetInput("Id", 0);
            // The sheet region is a fixed 1820 by 910 rectangle on world XY at the origin and does
            // not depend on the board size.
            sheet.SetInput("Region", new Rectangle3d(Plane.WorldXY, new Interval(0, 1820), new Interval(0, 910)));
            sheet.Connect("Elements", element, "Element");

            var ePath = Instances.CreateComponent("EPath");
            ePath.Connect("Sheet", sheet, "Sheet");
            ePath.SetInput("Thickness", thickness);
            ePath.Connect("MillingConfig", milling, "MillingConfig");

            var serializer = Instances.CreateComponent("PathJsonSerializer");
            serializer.Connect("EPath", ePath, "EPath");

            var writer = Instances.CreateComponent("WriteJson");
            writer.Connect("Json", serializer, "PathJson");
            writer.SetInput("SavePath", output);
            writer.SetInput("Write", true);

            // The order matters because each Solve collects the current output of the components
            // wired into it, so a source must be solved before its consumers; this array lists
            // them upstream first.
            var components = new[] { milling, element, sheet, ePath, serializer, writer };
            foreach (var component in components) component.Solve();

            // Each component keeps the messages of its last Solve, so all of them can be printed
            // once the chain has finished; for each component, errors come first, then warnings,
            // then remarks.
            foreach (var component in components)
                foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                    foreach (var text in component.RuntimeMessages(level))
                        Console.WriteLine($"{component.Name}: {level}: {text}");

            Console.WriteLine($"wrote {output}");
            return 0;
        }

        /// <summary>A closed board on XY at the origin: six planar faces, outlines counter-clockwise seen from outside.</summary>
        private static Brep Board(double w, double d, double t)
        {
            // Each outline runs counter-clockwise as seen from outside, so the faces point
            // outward; for example, the bottom goes (0,0), (0,d), (w,d), (w,0), which is
            // counter-clockwise when viewed from below.
            var outlines = new[]
            {
                new[] { new Point3d(0, 0, 0), new Point3d(0, d, 0), new Point3d(w, d, 0), new Point3d(w, 0, 0) }, // bottom
                new[] { new Point3d(0, 0, t), new Point3d(w, 0, t), new Point3d(w, d, t), new Point3d(0, d, t) }, // top
                new[] { new Point3d(0, 0, 0), new Point3d(w, 0, 0), new Point3d(w, 0, t), new Point3d(0, 0, t) }, // front
                new[] { new Point3d(0, d, 0), new Point3d(0, d, t), new Point3d(w, d, t), new Point3d(w, d, 0) }, // back
                new[] { new Point3d(0, 0, 0), new Point3d(0, 0, t), new Point3d(0, d, t), new Point3d(0, d, 0) }, // left
                new[] { new Point3d(w, 0, 0), new Point3d(w, d, 0), new Point3d(w, d, t), new Point3d(w, 0, t) }, // right
            };
            var faces = new List<Brep>();
            foreach (var outline in outlines)
            {
                // Repeating the first corner closes the polyline, which CreatePlanarBreps needs in
                // order to make a face.
                var loop = new List<Point3d>(outline) { outline[0] };
                faces.AddRange(Brep.CreatePlanarBreps(new PolylineCurve(loop), 0.01));
            }
            // A tolerance of 0.01 lets the six faces join along their shared edges, and element
            // [0] is taken as the joined board.
            return Brep.JoinBreps(faces, 0.01)[0];
        }
    }
}
