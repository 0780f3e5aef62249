/*
 * Loads images from a resource service, from files under the install directory's Resource folder,
 * or from assembly manifest resources, and converts them into OLE IPictureDisp objects through
 * OleCreateConverter. In the string overload, the "res:" or "file:" prefix picks the source.
 * GetPictureAndMask builds on GetImage to pair an image with a black-and-white mask.
 */
using System;
using WordAddInBase;
using Talsarix.Core;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace PelraVio
{
    public class ResourceUtil
    {
        public static stdole.IPictureDisp GetImageAsIPictureDisp(string resImgName)
        {
            // The prefix check is case-sensitive. A string with neither prefix, or a "res:" name
            // for which the service returns no bitmap, yields null.
            if (resImgName.StartsWith("res:"))
            {
                // Substring(4) drops "res:", so "res:Open" asks the service for "Open".
                Bitmap bitmap = ResourceService.GetBitmap(resImgName.Substring(4), false);
                if (bitmap != null)
                    return OleCreateConverter.ImageToPictureDisp(bitmap);
            }
            else if (resImgName.StartsWith("file:"))
            {
                string fileName = resImgName.Substring(5);
                string path = Path.Combine(AddinSettings.Instance.InstallDir, "Resource", fileName);
                // A missing file throws here instead of returning null.
                using (Stream stream = System.IO.File.Open(path, FileMode.Open, FileAccess.Read))
                {
                    return OleCreateConverter.StreamToPictureDisp(stream);
                }
            }
            return null;
        }


        public static stdole.IPictureDisp GetImageAsIPictureDisp(System.Reflection.Assembly assembly, string imageName)
        {
            using (Stream stream = assembly.GetManifestResourceStream(imageName))
            {
                if (stream != null)
                    return OleCreateConverter.StreamToPictureDisp(stream);
            }
            return null;
        }

        public static Bitmap GetImage(System.Reflection.Assembly assembly, string imageName)
        {
            using (Stream stream = assembly.GetManifestResourceStream(imageName))
            using (Image image = Image.FromStream(stream))
            {
                // A copy, because the loaded image needs its stream for as long as it lives.
                return new Bitmap(image);
            }
        }

        public static stdole.IPictureDisp[] GetPictureAndMask(Assembly assembly, string imageName)
        {
            using (Bitmap bitmap = GetImage(assembly, imageName))
            {
                using (Bitmap maskImages = new Bitmap(bitmap.Width, bitmap.Height))
                {
                    // The outer loop walks rows and the inner loop walks columns, while GetPixel
                    // and SetPixel take (x, y), hence (j, i).
                    for (int i = 0; i < bitmap.Height; i++)
                        for (int j = 0; j < bitmap.Width; j++)
                        {
                            Color color = bitmap.GetPixel(j, i);
                            // Only fully opaque pixels turn black in the mask. Any pixel with
                            // partial or full transparency turns white.
                            if (color.A == 255)
                                maskImages.SetPixel(j, i, Color.Black);
                            else
                                maskImages.SetPixel(j, i, Color.White);
                        }
                    // Index 0 holds the picture and index 1 the mask. Both are converted before
                    // the using blocks dispose their bitmaps.
                    return new stdole.IPictureDisp[] { OleCreateConverter.ImageToPictureDisp(bitmap), OleCreateConverter.ImageToPictureDisp(maskImages) };                      
                }
            }
        }
    }
}
