using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Data contract XML of the MZML model objects, as text.
    /// </summary>
    internal static class XmlAccessor
    {
        /// <summary>
        /// Writes the object under its own type, so a derived object passed as its base type
        /// reads back as the derived type.
        /// </summary>
        public static string SerializeDataContract<T>(T obj)
        {
            var serializer = new DataContractSerializer(obj.GetType());
            using (var text = new StringWriter())
            {
                using (var writer = XmlWriter.Create(text))
                {
                    serializer.WriteObject(writer, obj);
                }
                return text.ToString();
            }
        }

        public static T DeserializeDataContract<T>(string xml)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return (T)serializer.ReadObject(reader);
            }
        }
    }
}
