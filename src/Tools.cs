/*
 * Static helpers that turn objects into XML strings and back with XmlSerializer, and that remove a
 * temporary folder holding only files.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace OC_OSOutlookAdd_In
{
    public static class Tools
    {
        /// <summary>
        /// Serializes obj with the XmlSerializer; the XML declaration names the given encoding.
        /// </summary>
        public static string SerializeObjectToXmlString<T>(T obj, Encoding encoding)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = encoding, Indent = true }))
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, obj);
                }
                // The writer's using block must end first, so that its buffered output is flushed
                // into the stream before the stream is rewound and read.
                stream.Position = 0;
                // StreamReader detects and drops a byte order mark that the encoding wrote, so the
                // returned string starts with the XML declaration.
                using (StreamReader reader = new StreamReader(stream, encoding))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static T DeserializeXmlStringToObject<T>(string xml, Encoding encoding)
        {
            using (MemoryStream stream = new MemoryStream(encoding.GetBytes(xml)))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Deletes the files of a temporary folder, then the folder. Failures are only logged.
        /// </summary>
        public static void DeleteFolder(string folder)
        {
            try
            {
                // Only files directly in the folder are removed; a subfolder makes
                // Directory.Delete throw, and that error only reaches the log.
                foreach (string file in Directory.GetFiles(folder))
                {
                    File.Delete(file);
                }
                Directory.Delete(folder);
            }
            catch (Exception ex)
            {
                Logger.Log("error delete folder " + folder + ex);
            }
        }
    }
}
