// Stand-in for ZXing.Net.Mobile.Forms.ZXingBarcodeImageView: an Image that shows its BarcodeValue
// encoded as BarcodeFormat with BarcodeOptions, drawn with ZXing.Net into a bitmap (BMP) source.
using System.IO;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeFormatProperty =
            BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE,
                propertyChanged: (bindable, oldValue, newValue) => ((ZXingBarcodeImageView)bindable).Render());

        public static readonly BindableProperty BarcodeOptionsProperty =
            BindableProperty.Create(nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), null,
                defaultValueCreator: bindable => new EncodingOptions(),
                propertyChanged: (bindable, oldValue, newValue) => ((ZXingBarcodeImageView)bindable).Render());

        public static readonly BindableProperty BarcodeValueProperty =
            BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ZXingBarcodeImageView)bindable).Render());

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        /// <summary>
        /// The last drawing as a BMP file, or null while there is no value to draw.
        /// </summary>
        public byte[] Bitmap { get; private set; }

        /// <summary>
        /// Here the view draws itself on every property change; in ZXing.Net.Mobile a platform
        /// renderer draws the barcode instead.
        /// </summary>
        void Render()
        {
            if (string.IsNullOrEmpty(BarcodeValue))
            {
                Bitmap = null;
                Source = null;
                return;
            }

            var writer = new BarcodeWriterPixelData { Format = BarcodeFormat, Options = BarcodeOptions };
            var pixels = writer.Write(BarcodeValue);
            var bitmap = ToBmp(pixels.Width, pixels.Height, pixels.Pixels);
            Bitmap = bitmap;
            Source = ImageSource.FromStream(() => new MemoryStream(bitmap));
        }

        /// <summary>
        /// A 32-bit top-down BMP around BGRA pixels, as the pixel writer gives them.
        /// </summary>
        static byte[] ToBmp(int width, int height, byte[] bgra)
        {
            const int headerSize = 14 + 40;
            using (var stream = new MemoryStream(headerSize + bgra.Length))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)'B');
                writer.Write((byte)'M');
                writer.Write(headerSize + bgra.Length);
                writer.Write(0);
                writer.Write(headerSize);
                writer.Write(40);
                writer.Write(width);
                writer.Write(-height);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(0);
                writer.Write(bgra.Length);
                writer.Write(2835);
                writer.Write(2835);
                writer.Write(0);
                writer.Write(0);
                writer.Write(bgra);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
