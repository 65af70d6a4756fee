/*
 * Packs rectangular parts into bins, largest area first. Each part tries the existing bins in list
 * order and stops at the first that accepts it. If none does, it tries a fresh bin sized like the
 * first one, and is reported as unplaced if even that fails. Run sorts the caller's parts list in
 * place and appends new bins to the bins list.
 */
using VelleNor.CAM.Models;
using ValneRen.RectPack;
using ValneRen.Components.Nesting;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValneRen.RectPack
{
    public class RectPacker
    {
        public List<RectBin> bins { get; set; }
        public List<RectPart> parts { get; set; }
        public bool rotateParts { get; set; } = false;


        public RectPacker(List<RectBin> _bins, List<RectPart> _parts, bool _rotateParts)
        {
            bins = _bins;

            parts = _parts;
            rotateParts = _rotateParts;
        }

        public PlacementResult Run()
        {
            Sort();

            List<Placement> allPlacements = new List<Placement>();
            List<Unplaced> unplacedParts = new List<Unplaced>();

            foreach (var part in parts)
            {
                bool successfullyPlaced = false;

                //try to place part in bins
                foreach (var bin in bins)
                {
                    // This is first fit, not tightest fit. When rotateParts is set, the bin itself
                    // retries the part turned 90 degrees before refusing it.
                    successfullyPlaced = bin.TryAddToBin(part, ref allPlacements, rotateParts);

                    if (successfullyPlaced)
                    {
                        break;
                    }
                }
                //else make new bin
                if (!successfullyPlaced)
                {
                    // The new bin copies the size of bins[0], so the list must start with at least
                    // one bin. Its id is the current count; for example, with bins 0 and 1
                    // present, it gets id 2.
                    RectBin newBin = new RectBin(bins.Count(), bins[0].width, bins[0].height);
                    successfullyPlaced = newBin.TryAddToBin(part, ref allPlacements, rotateParts);

                    if (successfullyPlaced)
                    {
                        bins.Add(newBin);
                    }
                    else
                    {
                        // A part that cannot fit in an empty bin cannot fit in any new bin, so it
                        // is recorded once instead of opening more bins.
                        unplacedParts.Add(new Unplaced() { Part = part.id });
                    }
                }
            }
            return new PlacementResult()
            {
                placements = allPlacements,
                unplaced = unplacedParts
            };
        }

        private void Sort()
        {
            // This sorts in descending order of width times height; for example, a 4x5 part (area
            // 20) goes before a 3x6 part (area 18).
            parts.Sort((a, b) => b.Area().CompareTo(a.Area()));
        }

    }
}
