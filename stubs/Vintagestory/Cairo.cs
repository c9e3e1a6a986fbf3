// Stand-in for the Cairo graphics library that the game's GUI draws with: drawing is recorded, never rendered.
using System.Collections.Generic;

namespace Cairo
{
    public class ImageSurface
    {
        /// <summary>Each image drawn onto this surface, with where it went.</summary>
        public List<(byte[] Image, int X, int Y, int Width, int Height)> Drawn = new List<(byte[], int, int, int, int)>();
    }

    public class Context
    {
        public ImageSurface Target;
        public Context(ImageSurface target) { Target = target; }
    }

    public static class SurfaceDrawImage
    {
        public static void Image(ImageSurface surface, byte[] bitmap, int xPos, int yPos, int width, int height)
        {
            surface.Drawn.Add((bitmap, xPos, yPos, width, height));
        }
    }
}
