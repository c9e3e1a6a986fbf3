/*
 * Two orientations, HORIZONTAL and VERTICAL; HORIZONTAL is the default value zero.
 */
namespace gates.src.util
{
    public enum OrientationEnum
    {
        HORIZONTAL,
        VERTICAL
    }
}
