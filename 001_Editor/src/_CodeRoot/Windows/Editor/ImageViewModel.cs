/*
 * Base view model for a selectable image whose picture loads lazily from ImagePath the first time
 * Image is read. Subclasses supply the path and the target Size. The first read starts a
 * background download through WebRequestHandler, shrinks the picture to fit Size keeping its
 * aspect ratio, stores it as JPEG in ImageStream, and then resets Image. Resetting raises
 * PropertyChanged, so the next read builds the BitmapImage from the stream. Errors other than a
 * missing response or a 404 are drawn as text into the image instead.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace de.BrileTia.PIM.Editor
{
    public abstract class ImageViewModel : NotifyBase, ISelectableObject
    {
        private System.Windows.Media.Imaging.BitmapImage _Image;
        private bool _IsLoading;
        private bool _IsSelected;

        public abstract String ImagePath { get; }
        public abstract System.Drawing.Size Size { get; }

        public System.Windows.Media.Imaging.BitmapImage Image
        {
            get
            {
                // With a null ImagePath this returns null. Once _Image is set, later reads return
                // the cached instance without loading again.
                if (_Image == null && ImagePath != null)
                {
                    // _Image is assigned before the download branch, so while loading every read
                    // returns this empty bitmap. Only the task's Image = null makes the getter run
                    // again.
                    _Image = new System.Windows.Media.Imaging.BitmapImage();
                    if (ImageStream != null)
                    {
                        _Image.BeginInit();
                        // With BitmapCacheOption.None the bitmap reads from the stream on demand,
                        // so the MemoryStream stays referenced through ImageStream.
                        _Image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.None;
                        _Image.StreamSource = ImageStream;
                        _Image.EndInit();
                        IsLoading = false;
                    }
                    else if (!IsLoading)
                    {
                        IsLoading = true;
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            var ms = new MemoryStream();
                            try
                            {
                                // Image.FromStream needs its source stream open while the bitmap
                                // is used, hence the nested usings.
                                using (var data = new MemoryStream(WebRequestHandler.SendRequest(App.User, wc => wc.DownloadData(ImagePath))))
                                using (var image = (Bitmap)System.Drawing.Image.FromStream(data))
                                {
                                    var resizeComplete = false;
                                    var size = Size;
                                    // Scaling happens only when both sides exceed Size. For Size
                                    // 200×150 and an 800×400 image, the scale is min(0.25, 0.375)
                                    // = 0.25, giving 200×100. An 800×100 image is kept at full
                                    // size.
                                    if (size.Width < image.Width && size.Height < image.Height)
                                    {
                                        //resize image
                                        var scale = Math.Min(size.Width / (float)image.Width, size.Height / (float)image.Height);
                                        using (var resizedImage = new Bitmap(image, new Size((int)(image.Width * scale), (int)(image.Height * scale))))
                                        {
                                            resizedImage.Save(ms, ImageFormat.Jpeg);
                                            resizeComplete = true;
                                        }
                                    }
                                    if (!resizeComplete)
                                    {
                                        image.Save(ms, ImageFormat.Jpeg);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                //no http response or image not found: leave the image empty
                                var skipErrorImage = ex is WebException webEx
                                    && (!(webEx.Response is HttpWebResponse response) || response.StatusCode == HttpStatusCode.NotFound);

                                // The bitmap is sized from the measured error text and filled
                                // white first, so the black text is readable.
                                if (!skipErrorImage)
                                {
                                    // draw the error text into an image
                                    var size = TextRenderer.MeasureText(ex.ToDetailedString(), SystemFonts.DefaultFont);
                                    using (var image = new Bitmap(size.Width, size.Height))
                                    {
                                        using (var graphics = Graphics.FromImage(image))
                                        {
                                            graphics.FillRectangle(Brushes.White, 0, 0, size.Width, size.Height);
                                            graphics.DrawString(ex.ToDetailedString(), SystemFonts.DefaultFont, Brushes.Black, 0, 0);
                                        }
                                        image.Save(ms, ImageFormat.Jpeg);
                                    }
                                }
                            }

                            // The stream stays empty only in the skipped error cases. ImageStream
                            // stays null and Image is not reset, so the empty bitmap remains and
                            // no new download starts.
                            if (ms.Length == 0)
                            {
                                ImageStream = null;
                            }
                            else
                            {
                                // Rewinds to the start because the JPEG was just written and the
                                // BitmapImage reads from the current position.
                                ms.Position = 0;

                                ImageStream = ms;
                                // Setting Image to null raises PropertyChanged. Bindings then read
                                // the getter again, which now takes the ImageStream branch.
                                Image = null;
                            }

                            IsLoading = false;
                        });
                    }
                }
                return _Image;
            }
            private set
            {
                _Image = value;
                RaisePropertyChanged(nameof(Image));
            }
        }

        public MemoryStream ImageStream
        {
            get;
            private set;
        }

        /// <summary>
        /// True between the start of a download and its end. Without it, repeated reads during
        /// loading would start more downloads.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return _IsLoading;
            }

            private set
            {
                _IsLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
    }
}
