using System.IO;
using System.Xml.Serialization;

namespace SMU.Model
{
    /// <summary>
    /// Writes objects to files as XML.
    /// </summary>
    public static class FileControl
    {
        /// <summary>
        /// Writes the object to the file as XmlSerializer output, replacing the file.
        /// </summary>
        public static void SaveDataXml(string filename, object data)
        {
            using (StreamWriter writer = new StreamWriter(filename))
            {
                new XmlSerializer(data.GetType()).Serialize(writer, data);
            }
        }
    }
}
