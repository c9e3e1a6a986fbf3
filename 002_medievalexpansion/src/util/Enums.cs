/*
 * Declares waterwheel types and spacer generator modes; UNDERSHOT and NONE are each enum's zero
 * default.
 */
namespace medievalexpansion.src.util
{
    public enum WaterwheelType
    {
        UNDERSHOT,
        OVERSHOT,
        BREASTSHOT
    }

    public enum SpacerGeneratorEnum
    {
        NONE,
        CLONE,
        VARIANT
    }
}
