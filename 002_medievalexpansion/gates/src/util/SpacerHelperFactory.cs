/*
 * Builds SpacerHelper instances. The four-argument overload delegates to the five-argument one
 * with a null block, so spacers created through it have Block == null until it is set.
 */
using Vintagestory.API.Common;
using gates.src.model;

namespace gates.src.util
{
    public class SpacerHelperFactory
    {
        public static SpacerHelper CreateSpacerHelper(int field, int row, string name, OrientationEnum orientation)
        {
            return CreateSpacerHelper(field, row, name, orientation, null);
        }

        public static SpacerHelper CreateSpacerHelper(int field, int row, string name, OrientationEnum orientation, Block block)
        {
            SpacerHelper spacer = new SpacerHelper();
            spacer.Field = field;
            spacer.Row = row;
            spacer.Name = name;
            spacer.Block = block;
            spacer.Orientation = orientation;

            return spacer;
        }
    }
}
