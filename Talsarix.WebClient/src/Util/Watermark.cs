using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Talsarix.WebClient.Util
{
    /// <summary>
    /// Draws a blank picture of Width x Height with Text in light grey across its middle, and
    /// writes it as a JPEG to ResultImage.
    /// </summary>
    public class Watermark
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public string Text { get; set; }

        public string ResultImage { get; set; }

        public void Create()
        {
            // A zero or negative size still gives a 1 x 1 picture, so a file is always written.
            using (Bitmap bitmap = new Bitmap(System.Math.Max(Width, 1), System.Math.Max(Height, 1)))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    if (!string.IsNullOrEmpty(Text))
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        float size = System.Math.Max(bitmap.Height / 8f, 6f);
                        using (Font font = new Font(FontFamily.GenericSansSerif, size, FontStyle.Bold, GraphicsUnit.Pixel))
                        using (Brush brush = new SolidBrush(Color.FromArgb(80, Color.Gray)))
                        using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                        {
                            g.DrawString(Text, font, brush, new RectangleF(0, 0, bitmap.Width, bitmap.Height), format);
                        }
                    }
                }
                bitmap.Save(ResultImage, ImageFormat.Jpeg);
            }
        }
    }
}
