/*
 * Reads and writes a Config as XML at the path in its Filename property. Load replaces the
 * caller's object with the deserialized one and upgrades it through VersionConverter. Both methods
 * show failures in a message box and return false instead of throwing.
 */
namespace Burst_Analyzer.Configuration
{
    using System;
    using System.Xml.Serialization; // Serializer
    using System.IO; // Textwriter
    using System.Windows.Forms; // MessageBox

    internal static class ConfigApi
    {
        #region Methods

        /// <summary>
        /// The ref parameter lets Load hand back a new object, and the path comes from the object
        /// passed in. If the file is missing, Load returns false with no message and leaves that
        /// object unchanged.
        /// </summary>
        public static bool Load(ref Config config)
        {
            FileInfo configFile = new FileInfo(config.Filename);
            if (configFile.Exists)
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Config));
                    using (TextReader textReader = new StreamReader(config.Filename))
                    {
                        config = (Config)serializer.Deserialize(textReader);
                    }
                    // Brings settings read from an older file up to the current version before the
                    // caller uses them.
                    config.VersionConverter();
                    return true;
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Error while loading the config-file!\n" + e.Message);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public static bool Save(Config config)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Config));
                // StreamWriter creates the file or overwrites it entirely.
                using (System.IO.TextWriter textWriter = new StreamWriter(config.Filename))
                {
                    serializer.Serialize(textWriter, config);
                }
                return true;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error while saving the config-file!\n" + e.Message);
                return false;
            }
        }
        #endregion
    }
}
