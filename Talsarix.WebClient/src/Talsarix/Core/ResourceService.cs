using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;

namespace Talsarix.Core
{
    /// <summary>
    /// Texts, pictures and files of the add-in, kept in the "Resource" folder beside this assembly.
    /// Texts come from StringResources.resx, overlaid by StringResources.&lt;culture&gt;.resx for
    /// the current Language and its parent cultures; a key found in none gives the caller's
    /// default. Setting a different Language reloads the texts and raises LanguageChanged.
    /// </summary>
    public static class ResourceService
    {
        private const string StringResourcesName = "StringResources";

        private static string _resourceDirectory =
            Path.Combine(Path.GetDirectoryName(typeof(ResourceService).Assembly.Location), "Resource");

        private static string _language = CultureInfo.CurrentUICulture.Name;

        private static Dictionary<string, string> _strings;

        private static readonly Dictionary<string, Bitmap> _bitmaps = new Dictionary<string, Bitmap>();

        public static event EventHandler LanguageChanged;

        public static string ResourceDirectory
        {
            get { return _resourceDirectory; }
            set
            {
                _resourceDirectory = value;
                _strings = null;
                _bitmaps.Clear();
            }
        }

        /// <summary>
        /// Culture name of the texts, such as "en" or "zh-Hant"; empty for the neutral texts.
        /// </summary>
        public static string Language
        {
            get { return _language; }
            set
            {
                if (value == _language)
                {
                    return;
                }
                _language = value;
                _strings = null;
                if (LanguageChanged != null)
                {
                    LanguageChanged(null, EventArgs.Empty);
                }
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            if (Strings.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// The picture in the resource folder named name, or name + ".png". A missing picture gives
        /// null, or throws FileNotFoundException when throwIfMissing is true.
        /// </summary>
        public static Bitmap GetBitmap(string name, bool throwIfMissing)
        {
            Bitmap bitmap;
            if (_bitmaps.TryGetValue(name, out bitmap))
            {
                return bitmap;
            }
            foreach (string fileName in new string[] { name, name + ".png" })
            {
                string path = Path.Combine(ResourceDirectory, fileName);
                if (File.Exists(path))
                {
                    // The picture is copied so that the file is not kept open.
                    using (Image image = Image.FromFile(path))
                    {
                        bitmap = new Bitmap(image);
                    }
                    _bitmaps[name] = bitmap;
                    return bitmap;
                }
            }
            if (throwIfMissing)
            {
                throw new FileNotFoundException("Resource picture not found", name);
            }
            return null;
        }

        /// <summary>
        /// Full path of a resource file: in the resource folder, or beside this assembly when only
        /// there. The path is returned whether or not the file exists.
        /// </summary>
        public static string GetFilePath(string name)
        {
            string path = Path.Combine(ResourceDirectory, name);
            if (!File.Exists(path))
            {
                string besideAssembly = Path.Combine(Path.GetDirectoryName(typeof(ResourceService).Assembly.Location), name);
                if (File.Exists(besideAssembly))
                {
                    return besideAssembly;
                }
            }
            return path;
        }

        private static Dictionary<string, string> Strings
        {
            get
            {
                if (_strings == null)
                {
                    _strings = LoadStrings();
                }
                return _strings;
            }
        }

        private static Dictionary<string, string> LoadStrings()
        {
            Dictionary<string, string> strings = new Dictionary<string, string>();
            // From the neutral file to the most specific culture, each file overriding the ones
            // before: "zh-Hant" reads StringResources.resx, then StringResources.zh.resx, then
            // StringResources.zh-Hant.resx.
            List<string> names = new List<string>();
            for (CultureInfo culture = GetCulture(_language); culture != null && culture.Name.Length > 0; culture = culture.Parent)
            {
                names.Insert(0, StringResourcesName + "." + culture.Name + ".resx");
            }
            names.Insert(0, StringResourcesName + ".resx");
            foreach (string name in names)
            {
                string path = Path.Combine(ResourceDirectory, name);
                if (!File.Exists(path))
                {
                    continue;
                }
                using (ResXResourceReader reader = new ResXResourceReader(path))
                {
                    foreach (DictionaryEntry entry in reader)
                    {
                        strings[(string)entry.Key] = entry.Value == null ? null : entry.Value.ToString();
                    }
                }
            }
            return strings;
        }

        private static CultureInfo GetCulture(string name)
        {
            try
            {
                return string.IsNullOrEmpty(name) ? null : CultureInfo.GetCultureInfo(name);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }
    }
}
