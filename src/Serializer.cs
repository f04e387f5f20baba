/*
 * Wraps XmlSerializer to read and write objects as XML, either in files or in strings. File writes
 * create the target directory first and indent the output. Reads use the requested type, and
 * writes use the object's runtime type.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace Kingdee.K3.Setup.Fx
{
    public class Serializer
    {
        /// <summary>
        /// Checking existence up front makes a missing file throw FileNotFoundException carrying
        /// the path. If the root element does not match T, Deserialize throws; the cast yields null
        /// only when the result is not a T.
        /// </summary>
        public static T ReadXmlToObject<T>(string file) where T : class
        {
            if (!File.Exists(file)) throw new System.IO.FileNotFoundException(file);
            using (XmlReader reader = XmlReader.Create(file))
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                return ser.Deserialize(reader) as T;
            }
        }

        /// <summary>
        /// Uses the runtime type of value, so a derived object serializes with its own members. An
        /// existing file is overwritten, and a bare file name has no directory part and goes to the
        /// current directory.
        /// </summary>
        public static void SaveObjectToXml(string file, object value)
        {
            string dir = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            XmlWriterSettings setting = new XmlWriterSettings();
            setting.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(file, setting))
            {
                XmlSerializer serializer = new XmlSerializer(value.GetType());
                serializer.Serialize(writer, value);
            }
        }

        /// <summary>
        /// Null input returns null instead of XML. Because StringWriter reports UTF-16, the XML
        /// declaration names utf-16.
        /// </summary>
        public static string SerializeToXml(object obj)
        {
            if (obj == null) return null;
            StringBuilder sb = new StringBuilder();
            using (StringWriter sr = new StringWriter(sb))
            {
                XmlSerializer xSer = new XmlSerializer(obj.GetType());
                xSer.Serialize(sr, obj);
            }

            return sb.ToString();
        }

        public static T DeserializeFromXml<T>(string value) where T : class
        {
            T obj = null;
            using (StringReader sr = new StringReader(value))
            {
                XmlSerializer xSer = new XmlSerializer(typeof(T));
                obj = xSer.Deserialize(sr) as T;
            }

            return obj;
        }

        /// <summary>
        /// Deserializes as type and then casts to T, so type may be a subclass of T; a result that
        /// is not a T returns null.
        /// </summary>
        public static T DeserializeFromXml<T>(Type type, string value) where T : class
        {
            T obj = null;
            using (StringReader sr = new StringReader(value))
            {
                XmlSerializer xSer = new XmlSerializer(type);
                obj = xSer.Deserialize(sr) as T;
            }

            return obj;
        }

        /// <summary>
        /// Unlike the generic overload, this does not check existence first, so a missing file
        /// fails inside XmlReader.Create.
        /// </summary>
        public static object ReadXmlToObject(Type type, string xmlfile)
        {
            object obj = null;
            XmlSerializer serializer = new XmlSerializer(type);
            using (XmlReader reader = XmlReader.Create(xmlfile))
            {
                obj = serializer.Deserialize(reader);
            }
            return obj;
        }
    }
}
