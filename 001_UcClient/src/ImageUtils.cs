using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace UcClient
{
    /// <summary>
    /// Small bitmaps the chat and panel widgets draw from: rounded corner pieces, alpha masks,
    /// padded icons.
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// A rectangle of the given colour whose chosen corners are rounded with the radius
        /// cornerLength; outside a rounded corner the bitmap is transparent.
        /// </summary>
        public static Bitmap ColoredRectangle(Size size, Color color, bool roundTopLeft, bool roundTopRight,
            bool roundBottomLeft, bool roundBottomRight, int cornerLength)
        {
            Bitmap bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            int diameter = cornerLength * 2;
            Rectangle bounds = new Rectangle(0, 0, size.Width, size.Height);

            using (GraphicsPath path = new GraphicsPath())
            {
                if (roundTopLeft)
                    path.AddArc(bounds.Left, bounds.Top, diameter, diameter, 180, 90);
                else
                    path.AddLine(bounds.Left, bounds.Top, bounds.Left, bounds.Top);

                if (roundTopRight)
                    path.AddArc(bounds.Right - diameter, bounds.Top, diameter, diameter, 270, 90);
                else
                    path.AddLine(bounds.Right, bounds.Top, bounds.Right, bounds.Top);

                if (roundBottomRight)
                    path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0, 90);
                else
                    path.AddLine(bounds.Right, bounds.Bottom, bounds.Right, bounds.Bottom);

                if (roundBottomLeft)
                    path.AddArc(bounds.Left, bounds.Bottom - diameter, diameter, diameter, 90, 90);
                else
                    path.AddLine(bounds.Left, bounds.Bottom, bounds.Left, bounds.Bottom);

                path.CloseFigure();

                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (SolidBrush brush = new SolidBrush(color))
                {
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.FillPath(brush, path);
                }
            }

            return bitmap;
        }

        /// <summary>
        /// A new bitmap of the given size: the colours of colorBitmap from colorOffset on, each
        /// pixel with the alpha of alphaBitmap from alphaOffset on.
        /// </summary>
        public static Bitmap AddAlphaChannelFromBitmap(Bitmap colorBitmap, Bitmap alphaBitmap, Point colorOffset, Point alphaOffset, Size size)
        {
            Bitmap result = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);

            for (int y = 0; y < size.Height; y++)
            {
                for (int x = 0; x < size.Width; x++)
                {
                    Color color = colorBitmap.GetPixel(colorOffset.X + x, colorOffset.Y + y);
                    int alpha = alphaBitmap.GetPixel(alphaOffset.X + x, alphaOffset.Y + y).A;
                    result.SetPixel(x, y, Color.FromArgb(alpha, color));
                }
            }

            return result;
        }

        /// <summary>
        /// The image on a transparent canvas enlarged by the padding.
        /// </summary>
        public static Image EnlargeCanvas(Image image, Padding padding)
        {
            if (image == null)
                return null;

            Bitmap result = new Bitmap(image.Width + padding.Horizontal, image.Height + padding.Vertical, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                graphics.DrawImage(image, padding.Left, padding.Top, image.Width, image.Height);
            }
            return result;
        }
    }
}
