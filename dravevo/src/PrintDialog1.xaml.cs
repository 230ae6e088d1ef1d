using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace print
{
    /// <summary>
    /// Print preview of a picture (a screenshot of a view), printed through WPF's PrintDialog
    /// </summary>
    public partial class PrintDialog1 : Window
    {
        private Image image;

        public PrintDialog1(Image image, dct.LngDictionary dictionary)
        {
            InitializeComponent();
            this.Resources = dictionary.SetLanguage();
            this.image = image;
            bdPreview.Child = image;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            var printDialog = new PrintDialog();
            if (printDialog.ShowDialog() != true) return;

            // the picture is scaled to the printable area, keeping its proportions
            bdPreview.Child = null;
            var page = new Image { Source = image.Source, Stretch = System.Windows.Media.Stretch.Uniform };
            var size = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
            page.Measure(size);
            page.Arrange(new Rect(size));
            printDialog.PrintVisual(page, Title);
            bdPreview.Child = image;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// Saves pictures of the views to files
    /// </summary>
    public static class ExportDialog
    {
        /// <summary>
        /// Saves the bitmap in the format its file extension names (png when the extension is unknown)
        /// </summary>
        public static void ExportBitmapToFile(BitmapSource bitmap, string filepath)
        {
            BitmapEncoder encoder;
            switch (Path.GetExtension(filepath).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg": encoder = new JpegBitmapEncoder(); break;
                case ".bmp": encoder = new BmpBitmapEncoder(); break;
                case ".gif": encoder = new GifBitmapEncoder(); break;
                case ".tif":
                case ".tiff": encoder = new TiffBitmapEncoder(); break;
                default: encoder = new PngBitmapEncoder(); break;
            }
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(filepath))
            {
                encoder.Save(stream);
            }
        }
    }
}
