// Stands in for the part of iTextSharp 5's API that iTextSharp.LGPLv2.Core lacks: Image.ScaleToFit(Rectangle).
namespace iTextSharp.text
{
    public static class ImageExtensions
    {
        /// <summary>Scales the image to fit the rectangle's width and height, keeping its aspect.</summary>
        public static void ScaleToFit(this Image image, Rectangle rectangle)
        {
            image.ScaleToFit(rectangle.Width, rectangle.Height);
        }
    }
}
