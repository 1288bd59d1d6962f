/*
 * Saves objects to, and reads them from, XML files named "<name>.xml" in a Data folder under the
 * application base directory, using XmlSerializer. For example, name "Option" maps to
 * BaseDirectory\Data\Option.xml. Forum and Option use it for persistence, so only their public
 * read/write properties survive a round trip.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// 程序目录下 Data 文件夹中的 XML 数据文件
    /// </summary>
    internal static class DataFile
    {
        private static string getPath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name + ".xml");
        }

        public static void Save(string name, object obj)
        {
            string path = getPath(name);
            // Creates the Data folder on first save; the call does nothing when the folder already
            // exists. The StreamWriter then overwrites any existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (StreamWriter writer = new StreamWriter(path))
            {
                serializer.Serialize(writer, obj);
            }
        }

        /// <summary>
        /// 读取数据文件，文件不存在时返回 null
        /// </summary>
        public static object Load(string name, Type type)
        {
            string path = getPath(name);
            // A missing file is the only case that returns null; a file that exists but does not
            // match type makes Deserialize throw.
            if (!File.Exists(path)) return null;

            XmlSerializer serializer = new XmlSerializer(type);
            using (StreamReader reader = new StreamReader(path))
            {
                return serializer.Deserialize(reader);
            }
        }
    }
}
