/*
 * Defines a bitmap as its dimensions plus a pixel array, with operations that produce new bitmaps.
 */
namespace Gallatia.Imaging
{
    public interface IBitmap
    {
        int Width { get; }
        int Height { get; }
        int[] Pixels { get; }

        IBitmap Create(int width, int height);
        IBitmap Clone();
        IBitmap CreateThumbnail(int boundingWidth, int boundingHeight);
    }
}
