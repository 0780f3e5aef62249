// Stand-in for the report server's pictures (the real server cannot be had here): the catalogue icon of
// each element type and the About logo, drawn with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace ReportServer
{
    public static class Pictures
    {
        /// <summary>
        /// A 16x16 icon: a folder for folder types, else a page in a colour taken from the type name,
        /// marked with the name's first letter.
        /// </summary>
        public static byte[] Icon(string type)
        {
            int hash = 0;
            foreach (char c in type)
            {
                hash = hash * 31 + c;
            }
            Color color = Color.FromArgb(255, 60 + (hash & 0x7f), 60 + ((hash >> 7) & 0x7f), 60 + ((hash >> 14) & 0x7f));
            using (var bmp = new Bitmap(16, 16))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                using (var brush = new SolidBrush(color))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    if (type.Contains("FOLDER") || type.Contains("SPACE") || type == "PROJECT" || type.EndsWith("TREENODE"))
                    {
                        g.FillRectangle(Brushes.Goldenrod, 1, 3, 6, 3);
                        g.FillRectangle(Brushes.Gold, 1, 5, 14, 9);
                        g.DrawRectangle(Pens.DarkGoldenrod, 1, 5, 13, 8);
                    }
                    else
                    {
                        g.FillRectangle(brush, 2, 1, 12, 14);
                        g.DrawRectangle(Pens.DimGray, 2, 1, 11, 13);
                        using (var font = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Bold, GraphicsUnit.Pixel))
                        {
                            g.DrawString(type.Substring(0, Math.Min(1, type.Length)).ToUpperInvariant(), font, Brushes.White, 3, 3);
                        }
                    }
                }
                return Png(bmp);
            }
        }

        /// <summary>The About logo: the server's name on a 320x30 band.</summary>
        public static byte[] Logo(string name)
        {
            using (var bmp = new Bitmap(320, 30))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                using (var brush = new LinearGradientBrush(new Rectangle(0, 0, 320, 30), Color.SteelBlue, Color.LightSteelBlue, 0f))
                using (var font = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold, GraphicsUnit.Pixel))
                {
                    g.FillRectangle(brush, 0, 0, 320, 30);
                    g.DrawString(name, font, Brushes.White, 8, 6);
                }
                return Png(bmp);
            }
        }

        private static byte[] Png(Bitmap bmp)
        {
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
