/*
 * XmlSerializer helpers for the configuration, channel, label and sample files: write an object to
 * a file, read one back from a file or from XML text, each in the given encoding.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace GaldeVik.GeneralService
{
    public static class XmlHelper
    {
        public static void XmlSerializeToFile(object o, string path, Encoding encoding)
        {
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            using (StreamWriter writer = new StreamWriter(path, false, encoding))
            {
                serializer.Serialize(writer, o);
            }
        }

        public static T XmlDeserialize<T>(string s, Encoding encoding)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream(encoding.GetBytes(s)))
            using (StreamReader reader = new StreamReader(ms, encoding))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public static T XmlDeserializeFromFile<T>(string path, Encoding encoding)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamReader reader = new StreamReader(path, encoding))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
