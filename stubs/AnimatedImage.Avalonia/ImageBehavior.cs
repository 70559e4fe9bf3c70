// Stand-in for the AnimatedImage.Avalonia package, which is not served here: the attached property
// ImageBehavior.AnimatedSource on an Image shows the frames of the GIF at that URI in turn.
// SkiaSharp, which Avalonia brings, decodes them.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using SkiaSharp;

namespace AnimatedImage.Avalonia;

public static class ImageBehavior
{
    public static readonly AttachedProperty<Uri?> AnimatedSourceProperty =
        AvaloniaProperty.RegisterAttached<Image, Uri?>("AnimatedSource", typeof(ImageBehavior));

    static ImageBehavior()
    {
        AnimatedSourceProperty.Changed.AddClassHandler<Image>((image, e) => Animate(image, e.GetNewValue<Uri?>()));
    }

    public static Uri? GetAnimatedSource(Image image) => image.GetValue(AnimatedSourceProperty);

    public static void SetAnimatedSource(Image image, Uri? value) => image.SetValue(AnimatedSourceProperty, value);

    private static void Animate(Image image, Uri? source)
    {
        if (source == null) return;

        List<(Bitmap Bitmap, int DurationInMs)> frames = [];
        using (var stream = AssetLoader.Open(source))
        using (var codec = SKCodec.Create(stream))
        using (var skBitmap = new SKBitmap(codec.Info.WithColorType(SKColorType.Bgra8888)))
        {
            // Each frame is drawn over the one before it, as a GIF's frames may change only a part.
            for (var frameIndex = 0; frameIndex < Math.Max(codec.FrameCount, 1); frameIndex++)
            {
                codec.GetPixels(skBitmap.Info, skBitmap.GetPixels(), new SKCodecOptions(frameIndex, frameIndex - 1));
                using var skImage = SKImage.FromBitmap(skBitmap);
                using var png = skImage.Encode();
                var durationInMs = frameIndex < codec.FrameCount ? codec.FrameInfo[frameIndex].Duration : 0;
                frames.Add((new Bitmap(png.AsStream()), durationInMs > 0 ? durationInMs : 100));
            }
        }

        image.Source = frames[0].Bitmap;
        if (frames.Count == 1) return;

        var currentFrameIndex = 0;
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(frames[0].DurationInMs) };
        timer.Tick += (_, _) =>
        {
            currentFrameIndex = (currentFrameIndex + 1) % frames.Count;
            image.Source = frames[currentFrameIndex].Bitmap;
            timer.Interval = TimeSpan.FromMilliseconds(frames[currentFrameIndex].DurationInMs);
        };
        timer.Start();
    }
}
