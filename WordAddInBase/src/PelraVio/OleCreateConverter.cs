using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PelraVio
{
    /// <summary>
    /// Converts between System.Drawing images and OLE pictures (stdole.IPictureDisp), which the
    /// Office ribbon and command bars take and give. AxHost holds the conversions as protected
    /// static methods, so this class derives from it to reach them.
    /// </summary>
    public class OleCreateConverter : AxHost
    {
        private OleCreateConverter()
            : base(string.Empty)
        {
        }

        public static stdole.IPictureDisp ImageToPictureDisp(Image image)
        {
            return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
        }

        public static stdole.IPictureDisp StreamToPictureDisp(Stream stream)
        {
            using (Image image = Image.FromStream(stream))
            {
                return ImageToPictureDisp(image);
            }
        }

        /// <summary>
        /// The picture must hold a bitmap (Office's images do).
        /// </summary>
        public static Bitmap PictureDispToImage(stdole.IPictureDisp pictureDisp)
        {
            return (Bitmap)GetPictureFromIPictureDisp(pictureDisp);
        }
    }
}
