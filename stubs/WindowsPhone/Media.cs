// Stand-in for the Windows Phone SDK: colours, brushes and bitmaps, with the WriteableBitmap
// extensions and SaveJpeg. Decoding and encoding hand on to StbImageSharp and StbImageWriteSharp.
using System;
using System.IO;
using Microsoft.Devices;
using StbImageSharp;
using StbImageWriteSharp;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }
    }

    public class ImageSource
    {
    }

    public class Brush
    {
    }

    public class Transform
    {
    }

    public class CompositeTransform : Transform
    {
        public double Rotation { get; set; }
    }

    public class VideoBrush : Brush
    {
        public Transform RelativeTransform { get; set; }

        /// <summary>
        /// Shows the camera's view, which starts the camera.
        /// </summary>
        public void SetSource(PhotoCamera camera)
        {
            // Only starts the camera: no viewfinder picture is drawn, unlike the phone's
            // VideoBrush, which shows the camera's live view.
            camera.Start();
        }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// A picture as ARGB pixels, one int each, row by row.
    /// </summary>
    public class BitmapSource : ImageSource
    {
        /// <summary>
        /// Straight alpha, not premultiplied, unlike Silverlight's WriteableBitmap.Pixels, which
        /// hold premultiplied ARGB.
        /// </summary>
        internal int[] pixels = new int[0];

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        /// <summary>
        /// Decodes a JPEG or PNG from the start of the stream.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            streamSource.Position = 0;
            ImageResult image = ImageResult.FromStream(streamSource, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            SetSize(image.Width, image.Height);
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = image.Data[4 * i + 3] << 24 | image.Data[4 * i] << 16 | image.Data[4 * i + 1] << 8 | image.Data[4 * i + 2];
            }
        }

        /// <summary>
        /// Host action: writes the picture as PNG, as the screen shows it.
        /// </summary>
        public void SavePng(string path)
        {
            using (FileStream stream = File.Create(path))
            {
                new ImageWriter().WritePng(Rgba(), PixelWidth, PixelHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            }
        }

        internal void SetSize(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
            pixels = new int[width * height];
        }

        internal byte[] Rgba()
        {
            byte[] data = new byte[4 * pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                data[4 * i] = (byte)(pixels[i] >> 16);
                data[4 * i + 1] = (byte)(pixels[i] >> 8);
                data[4 * i + 2] = (byte)pixels[i];
                data[4 * i + 3] = (byte)(pixels[i] >> 24);
            }
            return data;
        }
    }

    public enum BitmapCreateOptions { None }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        /// <summary>
        /// Loads the file of the app's folder on the dispatcher, then raises ImageOpened.
        /// </summary>
        public BitmapImage(Uri uriSource)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                string folder = Path.GetDirectoryName(Application.Current.GetType().Assembly.Location);
                using (FileStream stream = File.OpenRead(Path.Combine(folder, uriSource.OriginalString)))
                {
                    SetSource(stream);
                }
                if (ImageOpened != null)
                {
                    ImageOpened(this, new RoutedEventArgs());
                }
            });
        }

        /// <summary>
        /// Stored and never read: the file loads on the dispatcher whatever the option says, while
        /// in Silverlight this option changes when the image gets created.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }

        public event EventHandler<RoutedEventArgs> ImageOpened;
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            SetSize(source.PixelWidth, source.PixelHeight);
            Array.Copy(source.pixels, pixels, pixels.Length);
        }

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            SetSize(pixelWidth, pixelHeight);
        }
    }

    public static class WriteableBitmapExtensions
    {
        public enum Interpolation { NearestNeighbor, Bilinear }

        /// <summary>
        /// A new bitmap, turned clockwise by 90, 180 or 270 degrees.
        /// </summary>
        public static WriteableBitmap Rotate(this WriteableBitmap bmp, int angle)
        {
            int w = bmp.PixelWidth;
            int h = bmp.PixelHeight;
            WriteableBitmap result = angle % 180 == 0 ? new WriteableBitmap(w, h) : new WriteableBitmap(h, w);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int target = angle == 90 ? x * h + h - 1 - y
                        : angle == 180 ? (h - 1 - y) * w + w - 1 - x
                        : angle == 270 ? (w - 1 - x) * h + y
                        : y * w + x;
                    result.pixels[target] = bmp.pixels[y * w + x];
                }
            }
            return result;
        }

        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            WriteableBitmap result = new WriteableBitmap(width, height);
            double scaleX = (double)bmp.PixelWidth / width;
            double scaleY = (double)bmp.PixelHeight / height;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (interpolation == Interpolation.NearestNeighbor)
                    {
                        result.pixels[y * width + x] = bmp.pixels[(int)(y * scaleY) * bmp.PixelWidth + (int)(x * scaleX)];
                        continue;
                    }
                    double sx = Math.Clamp((x + 0.5) * scaleX - 0.5, 0, bmp.PixelWidth - 1);
                    double sy = Math.Clamp((y + 0.5) * scaleY - 0.5, 0, bmp.PixelHeight - 1);
                    int x0 = (int)sx;
                    int y0 = (int)sy;
                    int x1 = Math.Min(x0 + 1, bmp.PixelWidth - 1);
                    int y1 = Math.Min(y0 + 1, bmp.PixelHeight - 1);
                    double fx = sx - x0;
                    double fy = sy - y0;
                    int pixel = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        double top = Channel(bmp, x0, y0, shift) * (1 - fx) + Channel(bmp, x1, y0, shift) * fx;
                        double bottom = Channel(bmp, x0, y1, shift) * (1 - fx) + Channel(bmp, x1, y1, shift) * fx;
                        pixel |= (int)Math.Round(top * (1 - fy) + bottom * fy) << shift;
                    }
                    result.pixels[y * width + x] = pixel;
                }
            }
            return result;
        }

        public static WriteableBitmap Crop(this WriteableBitmap bmp, int x, int y, int width, int height)
        {
            WriteableBitmap result = new WriteableBitmap(width, height);
            result.Blit(new Rect(0, 0, width, height), bmp, new Rect(x, y, width, height));
            return result;
        }

        /// <summary>
        /// Copies the source rectangle into the destination one, scaled to its size.
        /// </summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            // Source pixels overwrite the destination and are not blended, whereas the
            // WriteableBitmapEx Blit with these arguments blends by the source's alpha.
            for (int j = 0; j < (int)destRect.Height; j++)
            {
                for (int i = 0; i < (int)destRect.Width; i++)
                {
                    int x = (int)destRect.X + i;
                    int y = (int)destRect.Y + j;
                    int sx = (int)(sourceRect.X + i * sourceRect.Width / destRect.Width);
                    int sy = (int)(sourceRect.Y + j * sourceRect.Height / destRect.Height);
                    if (x >= 0 && y >= 0 && x < bmp.PixelWidth && y < bmp.PixelHeight && sx >= 0 && sy >= 0 && sx < source.PixelWidth && sy < source.PixelHeight)
                    {
                        bmp.pixels[y * bmp.PixelWidth + x] = source.pixels[sy * source.PixelWidth + sx];
                    }
                }
            }
        }

        public static Color GetPixel(this WriteableBitmap bmp, int x, int y)
        {
            int pixel = bmp.pixels[y * bmp.PixelWidth + x];
            return new Color { A = (byte)(pixel >> 24), R = (byte)(pixel >> 16), G = (byte)(pixel >> 8), B = (byte)pixel };
        }

        public static void SetPixel(this WriteableBitmap bmp, int x, int y, Color color)
        {
            bmp.pixels[y * bmp.PixelWidth + x] = color.A << 24 | color.R << 16 | color.G << 8 | color.B;
        }

        private static int Channel(WriteableBitmap bmp, int x, int y, int shift)
        {
            return (bmp.pixels[y * bmp.PixelWidth + x] >> shift) & 0xFF;
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Writes the bitmap as JPEG at that size and quality.
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            if (targetWidth != bitmap.PixelWidth || targetHeight != bitmap.PixelHeight)
            {
                bitmap = bitmap.Resize(targetWidth, targetHeight, WriteableBitmapExtensions.Interpolation.Bilinear);
            }
            new ImageWriter().WriteJpg(bitmap.Rgba(), bitmap.PixelWidth, bitmap.PixelHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, targetStream, quality);
        }
    }
}
