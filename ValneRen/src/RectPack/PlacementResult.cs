/*
 * Bundles the lists of placed and unplaced items from a packing run.
 */
using System.Collections.Generic;

namespace ValneRen.RectPack
{
    public struct PlacementResult

    {
        public List<Placement> placements;
        public List<Unplaced> unplaced;
    }
}
