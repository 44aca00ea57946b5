using System;
using System.Globalization;
using zenvevan.Models.Constants;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// A file name as the icon of its kind: a PDF icon for PDF files, an image icon otherwise.
    /// </summary>
    public class PdfPngIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value as string ?? string.Empty;
            return ImageSource.FromFile(name.EndsWith(ApiConstants.PdfExt, StringComparison.OrdinalIgnoreCase) ? "file_pdf.png" : "gallery_30.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
