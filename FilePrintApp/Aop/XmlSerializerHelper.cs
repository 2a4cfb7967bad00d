/*
 * Writes an object to an XML file and reads it back with XmlSerializer, which handles only public
 * types with public read/write members and a parameterless constructor.
 */
using System.IO;

namespace FilePrintApp.Aop
{
    /// <summary>
    /// XML 文件的写入与读回（data.xml）
    /// </summary>
    public class XmlSerializerHelper
    {
        /// <summary>
        /// 对象写为 XML 文件，覆盖原文件
        /// </summary>
        public static void XmlSerializer<T>(T obj, string sPath)
        {
            // FileMode.Create replaces any existing file from the start.
            using (FileStream fs = new FileStream(sPath, FileMode.Create))
            {
                new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(fs, obj);
            }
        }

        /// <summary>
        /// 从 XML 文件读回对象
        /// </summary>
        public static T XmlDeserialize<T>(string sPath)
        {
            // A missing file throws FileNotFoundException, which is why RunClass checks that the
            // file exists first; XML that does not match T throws InvalidOperationException.
            using (FileStream fs = new FileStream(sPath, FileMode.Open))
            {
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }
    }
}
