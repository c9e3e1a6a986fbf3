/*
 * Plain data holder for one grid slot: field and row indices, a name, an orientation and an
 * optional block.
 */
using Vintagestory.API.Common;
using gates.src.util;

namespace gates.src.model
{
    public class SpacerHelper
    {
        public OrientationEnum Orientation { get; set; }
        public int Field { get; set; }
        public int Row { get; set; }
        public string Name { get; set; }
        public Block Block { get; set; }

    }
}
