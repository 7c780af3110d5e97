using System.Text;
using System.Xml.Serialization;

namespace lanbenia.techbase.filesystem
{
    /// <summary>
    /// XML serialisation helpers.
    /// </summary>
    public static class XmlFunctions
    {
        /// <summary>
        /// The object as an XML document with a UTF-8 declaration, so the text can be written to a
        /// UTF-8 file and read back.
        /// </summary>
        public static string SaveToString<T>(T value)
        {
            using var writer = new Utf8StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, value);
            return writer.ToString();
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
