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

        /// <summary>
        /// The barcode as a WPF image, encoded through the given image format.
        /// </summary>
        public BitmapSource RenderToBitmapSource(ImageFormat format)
        {
            var writer = new BarcodeWriter
            {
                Format = Format,
                Options = new EncodingOptions { Width = 400, Height = 200, PureBarcode = PureBarcode, Margin = 2 }
            };

            using (var bitmap = writer.Write(content))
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
