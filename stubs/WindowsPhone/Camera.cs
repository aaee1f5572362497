// Stand-in for the phone's camera device (Microsoft.Devices) and its camera key. The sensor is
// landscape and the phone is held upright: a frame is the scene, a picture file the host sets (or
// plain grey), turned a quarter turn anticlockwise and scaled to the resolution. Every event comes
// on the dispatcher after the call that caused it has returned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Microsoft.Devices
{
    public enum CameraType { Primary }

    public enum FlashMode { On = 1, Off = 2, Auto = 3, RedEyeReduction = 4 }

    public class CameraOperationCompletedEventArgs : EventArgs
    {
    }

    public class ContentReadyEventArgs : EventArgs
    {
        public Stream ImageStream { get; internal set; }
    }

    public class PhotoCamera : IDisposable
    {
        /// <summary>
        /// A fixed list of sizes, whereas the phone's camera reports the resolutions its sensor
        /// supports.
        /// </summary>
        private static readonly Size[] resolutions = { new Size(640, 480), new Size(1280, 960), new Size(2048, 1536) };

        private bool disposed;

        private Size resolution = resolutions[0];

        private FlashMode flashMode = FlashMode.Off;

        /// <summary>
        /// The type is not read; on the phone it chooses the primary or the front-facing camera.
        /// </summary>
        public PhotoCamera(CameraType type)
        {
        }

        /// <summary>
        /// Host action: the picture file the camera sees; null for plain grey.
        /// </summary>
        public static string Scene { get; set; }

        public IEnumerable<Size> AvailableResolutions
        {
            get
            {
                Check();
                return resolutions;
            }
        }

        public Size Resolution
        {
            get
            {
                Check();
                return resolution;
            }
            set
            {
                Check();
                resolution = value;
            }
        }

        public FlashMode FlashMode
        {
            get
            {
                Check();
                return flashMode;
            }
            set
            {
                Check();
                flashMode = value;
            }
        }

        public bool IsFocusSupported
        {
            get
            {
                Check();
                // Always true here, whatever the hardware; the phone reports whether its camera
                // can focus.
                return true;
            }
        }

        public event EventHandler<CameraOperationCompletedEventArgs> Initialized;

        public event EventHandler<CameraOperationCompletedEventArgs> AutoFocusCompleted;

        public event EventHandler<CameraOperationCompletedEventArgs> CaptureCompleted;

        public event EventHandler<ContentReadyEventArgs> CaptureThumbnailAvailable;

        public event EventHandler<ContentReadyEventArgs> CaptureImageAvailable;

        public bool IsFlashModeSupported(FlashMode mode)
        {
            Check();
            // Any mode counts as supported here, while on the phone the answer depends on the
            // device's flash.
            return true;
        }

        public void Focus()
        {
            Check();
            Raise(AutoFocusCompleted, new CameraOperationCompletedEventArgs());
        }

        public void CancelFocus()
        {
            Check();
        }

        /// <summary>
        /// Takes a frame: the 320x240 thumbnail comes first, then the image, then completion.
        /// </summary>
        public void CaptureImage()
        {
            Check();
            Console.WriteLine("[Camera] capture at " + resolution.Width + "x" + resolution.Height + ", flash " + flashMode);
            WriteableBitmap frame = SceneFrame().Rotate(270).Resize((int)resolution.Width, (int)resolution.Height, WriteableBitmapExtensions.Interpolation.Bilinear);
            Raise(CaptureThumbnailAvailable, Ready(frame.Resize(320, 240, WriteableBitmapExtensions.Interpolation.Bilinear)));
            Raise(CaptureImageAvailable, Ready(frame));
            Raise(CaptureCompleted, new CameraOperationCompletedEventArgs());
        }

        public void Dispose()
        {
            disposed = true;
        }

        internal void Start()
        {
            Check();
            Raise(Initialized, new CameraOperationCompletedEventArgs());
        }

        private void Check()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("PhotoCamera");
            }
        }

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            // Events come on the dispatcher here; the phone's PhotoCamera raises them on a
            // background thread, so app handlers that touch the page still have to dispatch.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (handler != null)
                {
                    handler(this, args);
                }
            });
        }

        private static WriteableBitmap SceneFrame()
        {
            BitmapImage scene = new BitmapImage();
            if (Scene == null)
            {
                WriteableBitmap grey = new WriteableBitmap(480, 640);
                Array.Fill(grey.pixels, unchecked((int)0xFF808080));
                return grey;
            }
            using (FileStream stream = File.OpenRead(Scene))
            {
                scene.SetSource(stream);
            }
            return new WriteableBitmap(scene);
        }

        private static ContentReadyEventArgs Ready(WriteableBitmap bitmap)
        {
            MemoryStream stream = new MemoryStream();
            bitmap.SaveJpeg(stream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 90);
            return new ContentReadyEventArgs { ImageStream = stream };
        }
    }

    /// <summary>
    /// The camera key. Its Raise members are host actions: a half press, a full press, a release.
    /// </summary>
    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyHalfPressed;

        public static event EventHandler ShutterKeyPressed;

        public static event EventHandler ShutterKeyReleased;

        public static void RaiseShutterKeyHalfPressed()
        {
            Raise(ShutterKeyHalfPressed);
        }

        public static void RaiseShutterKeyPressed()
        {
            Raise(ShutterKeyPressed);
        }

        public static void RaiseShutterKeyReleased()
        {
            Raise(ShutterKeyReleased);
        }

        internal static void Reset()
        {
            ShutterKeyHalfPressed = null;
            ShutterKeyPressed = null;
            ShutterKeyReleased = null;
        }

        private static void Raise(EventHandler key)
        {
            if (key != null)
            {
                key(null, EventArgs.Empty);
            }
        }
    }
}
