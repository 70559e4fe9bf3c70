/*
 * Loads the arrow cursor image from the shared assets and scales it to the pixel density of the
 * screen showing the given window. It then builds a cursor with its hotspot at the top-left
 * corner.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Schule_als_Staat.Ui.Shared
{
    /// <summary>
    /// Service, um Cursor einzulesen.
    /// </summary>
    public static class CursorService
    {
        public static Cursor GetCursor(Window window)
        {
            using (var stream = AssetLoader.Open(new Uri("avares://Schule_als_Staat.Ui.Shared/Assets/Cursors/arrow.cur")))
            {
                using (var bitmap = new Bitmap(stream))
                {
                    var scaling = window?.Screens?.ScreenFromVisual(window!)?.Scaling ?? 1d;
                    // The base size is 32 pixels, so a scaling of 1.5 gives 48. A missing window
                    // or screen falls back to 1, which gives 32.
                    var targetSize = (int)Math.Round(32 * scaling);
                    var scaledBitmap = bitmap.CreateScaledBitmap(new PixelSize(targetSize, targetSize), BitmapInterpolationMode.HighQuality);
                    return new Cursor(scaledBitmap, new PixelPoint(0, 0));
                }
            }
        }
    }
}
