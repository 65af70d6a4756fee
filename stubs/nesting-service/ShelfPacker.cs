// Stand-in for the outside nesting web service and its result storage: a simple shelf packer on
// bounding boxes (largest part first, first fit over open bins, new bins opened as needed).
using System;
using System.Collections.Generic;
using System.Linq;

namespace NestingService
{
    public static class ShelfPacker
    {
        private const double Eps = 1e-6;

        private sealed class Shelf { public double Y, Height, UsedWidth; }

        private sealed class OpenBin
        {
            public BinSpec Spec;
            public readonly List<Shelf> Shelves = new List<Shelf>();
            public double Top;

            public bool TryPlace(double w, double h, out double x, out double y)
            {
                x = y = 0;
                if (w > Spec.Width + Eps || h > Spec.Height + Eps) return false;
                foreach (var s in Shelves)
                {
                    if (h <= s.Height + Eps && s.UsedWidth + w <= Spec.Width + Eps)
                    {
                        x = s.UsedWidth; y = s.Y; s.UsedWidth += w;
                        return true;
                    }
                }
                if (Top + h <= Spec.Height + Eps)
                {
                    Shelves.Add(new Shelf { Y = Top, Height = h, UsedWidth = w });
                    x = 0; y = Top; Top += h;
                    return true;
                }
                return false;
            }
        }

        private sealed class Candidate
        {
            public double Angle, MinX, MinY, Width, Height;
            public List<Point2> Turned;
        }

        /// <summary>The points turned about the origin (counter-clockwise, radians) and their box.</summary>
        private static Candidate MakeCandidate(List<Point2> pts, double angle)
        {
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            var t = pts.Select(p => new Point2(p.X * cos - p.Y * sin, p.X * sin + p.Y * cos)).ToList();
            double minX = t.Min(p => p.X), minY = t.Min(p => p.Y);
            return new Candidate
            {
                Angle = angle, Turned = t, MinX = minX, MinY = minY,
                Width = t.Max(p => p.X) - minX, Height = t.Max(p => p.Y) - minY,
            };
        }

        public static NestingResult Pack(NestingRequest req)
        {
            var result = new NestingResult();
            int steps = Math.Max(1, req.Config?.RotationSteps ?? 1);
            var bins = new List<OpenBin>();

            // Unrotated first, then the other multiples of 360/steps degrees.
            var angles = Enumerable.Range(0, steps).Select(k => 2 * Math.PI * k / steps).ToList();

            var parts = req.Parts.Select(p => new { Part = p, Pts = p.Points ?? new List<Point2>() }).ToList();

            var ordered = parts
                .Where(p => p.Pts.Count > 0)
                .Select(p => new { p.Part, Cands = angles.Select(a => MakeCandidate(p.Pts, a)).ToList() })
                .OrderByDescending(p => p.Cands[0].Width * p.Cands[0].Height)
                .ThenByDescending(p => Math.Max(p.Cands[0].Width, p.Cands[0].Height))
                .ThenBy(p => p.Part.Id)
                .ToList();

            foreach (var p in parts.Where(p => p.Pts.Count == 0))
                result.Unplaced.Add(new PartOutline { Id = p.Part.Id, Points = new List<Point2>() });

            foreach (var item in ordered)
            {
                // The open bins first, then a new one: the request's bins in order, the last one repeated.
                var tmpl = req.Bins[Math.Min(bins.Count, req.Bins.Count - 1)];
                var fresh = new OpenBin { Spec = new BinSpec { Id = bins.Count, Width = tmpl.Width, Height = tmpl.Height } };
                OpenBin target = null; Candidate chosen = null; double x = 0, y = 0;
                foreach (var b in bins.Append(fresh))
                {
                    foreach (var c in item.Cands)
                        if (b.TryPlace(c.Width, c.Height, out x, out y)) { target = b; chosen = c; break; }
                    if (target != null) break;
                }
                if (target == null)
                {
                    result.Unplaced.Add(new PartOutline { Id = item.Part.Id, Points = item.Part.Points });
                    continue;
                }
                if (target == fresh) bins.Add(fresh);

                var pos = new Point2(x - chosen.MinX, y - chosen.MinY);
                result.Placements.Add(new Placement { Bin = target.Spec.Id, Part = item.Part.Id, Position = pos, Rotation = chosen.Angle });
                result.Placed.Add(new PartOutline
                {
                    Id = item.Part.Id,
                    Points = chosen.Turned.Select(q => new Point2(q.X + pos.X, q.Y + pos.Y)).ToList(),
                });
            }

            result.Bins = bins.Select(b => b.Spec).ToList();
            result.Placed = result.Placed.OrderBy(p => p.Id).ToList();
            result.Unplaced = result.Unplaced.OrderBy(p => p.Id).ToList();
            return result;
        }
    }
}
