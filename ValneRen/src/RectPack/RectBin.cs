using Rhino.Geometry;
using System.Collections.Generic;

namespace ValneRen.RectPack
{
    /// <summary>
    /// A sheet packed by the skyline method: each skyline point marks where a flat run of filled
    /// height starts, sorted by X.
    /// </summary>
    public class RectBin
    {
        public RectPart part { get; set; }
        public List<Point3d> skyline { get; set; } = new List<Point3d>();

        public double width { get; set; }
        public double height { get; set; }

        public RectBin(int _id, double _width, double _height)
        {
            BoundingBox bbox = new BoundingBox(new Point3d(0, 0, 0), new Point3d(_width, _height, 0));

            width = _width;
            height = _height;
            part = new RectPart(_id, bbox, 0);

            // The skyline starts as a single run at height zero across the whole sheet width.
            skyline = new List<Point3d> { new Point3d(0, 0, 0) };
        }

        public bool CanFit(RectPart part)
        {
            return part.width <= width && part.height <= height;
        }

        public bool CanFitAfter90Rotation(RectPart part)
        {
            return part.width <= height && part.height <= width;
        }

        /// <summary>
        /// Tries the part upright, then once turned a quarter turn if rotateParts is set; the loop
        /// ends after the second try because rotated flips back to false.
        /// </summary>
        public bool TryAddToBin(RectPart _part, ref List<Placement> allPlacements, bool rotateParts)
        {
            RectPart part = _part;
            bool rotated = false;

            do
            {
                int best1 = int.MaxValue;
                int best2 = int.MaxValue;
                double bestX = double.MaxValue;
                double bestY = double.MaxValue;

                // find min y (best fit)
                for (int index = 0; index < skyline.Count; index++)
                {
                    double x = skyline[index].X;
                    double y = skyline[index].Y;
                    double width = part.width;
                    double height = part.height;

                    // Skyline X grows along the list, so once the part overruns the right edge
                    // here, every later point overruns too.
                    if (width > this.width - x)
                    {
                        // part won't fit to right of bin -- break out of the loop because there's nothing more to the right
                        break;
                    }

                    // Points higher than the best found so far cannot give a lower resting height.
                    if (y > bestY)
                    {
                        // this point can't give a better fit -- skip it
                        continue;
                    }

                    double cur_x = x + width;
                    int cur_index = index + 1;

                    // Walks every run the part's width covers; the part rests on the highest of
                    // them, so y becomes that run's height.
                    while (cur_index < skyline.Count && cur_x > skyline[cur_index].X)
                    {
                        if (y < skyline[cur_index].Y)
                        {
                            y = skyline[cur_index].Y;
                        }

                        cur_index++;
                    }

                    // skip the current skyline point if it doesn't improve the fit
                    if (y >= bestY)
                    {
                        continue;
                    }

                    // skip the current skyline point if the part doesn't fit at all in the bin
                    if (height > this.height - y)
                    {
                        continue;
                    }

                    best1 = index;
                    best2 = cur_index;
                    bestX = x;
                    bestY = y;
                }

                if (best1 != int.MaxValue)
                {
                    // best2 is the first skyline point past the part's right edge, so
                    // best1..best2-1 are the runs it covers.
                    UpdateSkyline(best1, best2, bestX, bestY, part);

                    BoundingBox partBBox = part.GetBounds();
                    Placement newPlacement = new Placement()
                    {
                        Bin = this.part.id,
                        Part = part.id,
                        SubPart = part.subId,
                        Position = new VelleNor.CAM.Models.Coord2d(bestX - partBBox.Min.X, bestY - partBBox.Min.Y),
                        Rotation = rotated ? 90 : 0
                    };
                    allPlacements.Add(newPlacement);

                    return true;
                }
                else if (!rotateParts)
                {
                    return false;
                }
                else
                {
                    // Rotated points keep their own bounds, so the next pass uses the swapped
                    // width and height.
                    part = part.Rotate90();
                    rotated = !rotated;
                }
            }
            while (rotated == true);

            return false;
        }

        public bool TryAddToBinOld(RectPart part, ref List<Placement> allPlacements)
        {
            int best1 = int.MaxValue;
            int best2 = int.MaxValue;
            double bestX = double.MaxValue;
            double bestY = double.MaxValue;

            // find min y (best fit)
            for (int index = 0; index < skyline.Count; index++)
            {
                double x = skyline[index].X;
                double y = skyline[index].Y;

                if (part.width > width - x)
                {
                    // part won't fit to right of bin -- break out of the loop because there's nothing more to the right
                    break;
                }

                if (y > bestY)
                {
                    // this point can't give a better fit -- skip it
                    continue;
                }

                double cur_x = x + part.width;
                int cur_index = index + 1;

                while (cur_index < skyline.Count && cur_x > skyline[cur_index].X)
                {
                    if (y < skyline[cur_index].Y)
                    {
                        y = skyline[cur_index].Y;
                    }

                    cur_index++;
                }

                // skip the current skyline point if it doesn't improve the fit
                if (y >= bestY)
                {
                    continue;
                }

                // skip the current skyline point if the part doesn't fit at all in the bin
                if (part.height > height - y)
                {
                    continue;
                }

                best1 = index;
                best2 = cur_index;
                bestX = x;
                bestY = y;
            }

            if (best1 == int.MaxValue)
            {
                // no good fit in the whole bin for this part
                return false;
            }
            else
            {
                UpdateSkyline(best1, best2, bestX, bestY, part);

                BoundingBox partBBox = part.GetBounds();
                Placement newPlacement = new Placement()
                {
                    Bin = this.part.id,
                    Part = part.id,
                    Position = new VelleNor.CAM.Models.Coord2d(bestX - partBBox.Min.X, bestY - partBBox.Min.Y),
                    Rotation = 0
                };
                allPlacements.Add(newPlacement);

                return true;
            }
        }

        /// <summary>
        /// Replaces the covered runs with the part's top run, plus a run at the old height starting
        /// at its right edge when the part leaves part of the last covered run exposed.
        /// </summary>
        public void UpdateSkyline(int best1, int best2, double bestX, double bestY, RectPart part)
        {
            int countToDelete = best2 - best1;

            List<Point3d> segmentToInsert = new List<Point3d>();

            // part's max height for the segment between bestX and bestX + part.GetWidth()
            segmentToInsert.Add(new Point3d(bestX, bestY + part.height, 0));

            // part's max height for the segment between bestX + part.GetWidth() and the next x
            Point3d rightPt = new Point3d(bestX + part.width, skyline[best2 - 1].Y, 0);

            // The right run is added only if something remains between the part's edge and the
            // next point or the sheet edge; e.g. a part ending at X 40 on a run that reaches to 60
            // adds a point at 40.
            if ((rightPt.X < width && best2 >= skyline.Count) ||
                (best2 < skyline.Count && rightPt.X < skyline[best2].X))
            {
                segmentToInsert.Add(rightPt);
            }

            skyline.RemoveRange(best1, countToDelete);
            skyline.InsertRange(best1, segmentToInsert);
        }
    }
}
