/*
 * Names a part, by its id, that no bin could take.
 */
namespace ValneRen.RectPack
{
    public struct Unplaced
    {
        public int Part { get; set; }
    }
}
