using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.Common;

namespace MSWBasicUtils
{
    /// <summary>
    /// Renders a text as a barcode in the chosen ZXing format.
    /// </summary>
    public class BarCodeCreator
    {
        private readonly string content;

        public BarCodeCreator(string content)
        {
            this.content = content;
        }

        public BarcodeFormat Format { get; set; } = BarcodeFormat.QR_CODE;

        /// <summary>
        /// When true, no human-readable text is drawn under the code.
        /// </summary>
        public bool PureBarcode { get; set; }

        public int Width { get; set; } = 400;

        public int Height { get; set; } = 200;

        public Bitmap RenderToBitmap()
        {
            var writer = new BarcodeWriter
            {
                Format = Format,
                Options = new EncodingOptions { Width = Width, Height = Height, PureBarcode = PureBarcode, Margin = 2 }
            };

            return writer.Write(content);
        }

        /// <summary>
        /// The barcode as a WPF image, encoded through the given image format.
        /// </summary>
        public BitmapSource RenderToBitmapSource(ImageFormat format)
        {
            using (var bitmap = RenderToBitmap())
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, format);
                stream.Position = 0;

                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
