using System;
using System.IO;
using System.Text;
using System.Xml;
using Talsarix.WebClient.Util;

namespace Talsarix.Core
{
    /// <summary>
    /// The add-in's user properties, kept in Properties.xml in a configuration folder. Until
    /// InitializeService is called the folder is the add-in's AppDataDir, taken the first time a
    /// property is used after GlobalConfig.Settings is published; before that the store lives in
    /// memory only and Initialized is false.
    /// </summary>
    public static class PropertyService
    {
        private const string FileName = "Properties.xml";

        private static Properties _properties = new Properties();

        private static string _propertiesFile;

        public static bool Initialized { get; private set; }


        /// <summary>
        /// Loads the store from Properties.xml in configDirectory (empty when there is no file);
        /// later changes are written there.
        /// </summary>
        public static void InitializeService(string configDirectory)
        {
            _propertiesFile = Path.Combine(configDirectory, FileName);
            Properties loaded = new Properties();
            if (File.Exists(_propertiesFile))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(_propertiesFile);
                loaded = Properties.Load(doc.DocumentElement);
            }
            _properties = loaded;
            Initialized = true;
        }

        public static T Get<T>(string key, T defaultValue)
        {
            EnsureInitialized();
            return _properties.Get(key, defaultValue);
        }

        /// <summary>
        /// Stores the value and writes the file at once when the service is initialized.
        /// </summary>
        public static void Set<T>(string key, T value)
        {
            EnsureInitialized();
            _properties.Set(key, value);
            Save();
        }

        public static void Save()
        {
            if (!Initialized)
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_propertiesFile));
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter writer = XmlWriter.Create(_propertiesFile, settings))
            {
                _properties.Save(writer);
            }
        }

        private static void EnsureInitialized()
        {
            if (!Initialized && GlobalConfig.Settings != null)
            {
                InitializeService(GlobalConfig.Settings.AppDataDir);
            }
        }
    }
}
