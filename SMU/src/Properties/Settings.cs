using System;
using System.IO;
using System.Xml.Serialization;

namespace SMU.Properties
{
    /// <summary>
    /// The user's settings: which SMU panels and graphs are shown and the remembered choices of
    /// the new-data dialog. Loaded once from an XML file in the user's application-data folder;
    /// Save writes them back.
    /// </summary>
    public sealed class Settings
    {
        private static readonly string settingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SMU", "Settings.xml");

        private static Settings defaultInstance;

        /// <summary>
        /// The one instance, read from the settings file on first use. A missing or unreadable
        /// file gives the defaults.
        /// </summary>
        public static Settings Default
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = Load();
                }
                return defaultInstance;
            }
        }

        public bool SMU1Visible { get; set; } = true;
        public bool SMU2Visible { get; set; } = true;
        public bool Graph1Visible { get; set; } = true;
        public bool Graph2Visible { get; set; } = true;
        public bool NewDataAnalyse { get; set; } = true;
        public bool NewDataSave { get; set; } = true;
        public bool NewDataRememberOptions { get; set; } = false;

        /// <summary>
        /// Writes the settings to the file, creating its folder when needed.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
            using (FileStream stream = new FileStream(settingsFile, FileMode.Create))
            {
                new XmlSerializer(typeof(Settings)).Serialize(stream, this);
            }
        }

        private static Settings Load()
        {
            try
            {
                if (File.Exists(settingsFile))
                {
                    using (FileStream stream = File.OpenRead(settingsFile))
                    {
                        return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (IOException)
            {
            }
            return new Settings();
        }
    }
}
