/*
 * Turns objects into XML strings and back with DataContractSerializer. The generic reader
 * delegates to the Type-based overload and casts the result, so both share the same input checks
 * and reader settings.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Lantedor.CS.HotListPermitFileUpdater.Common.CommonAPI
{
    public class SerializationHelper
    {
        #region Methods

        public static string DataContractSerializeObject<T>(T objectToSerialize)
        {
            var memStr = new MemoryStream();

            var serializer = new DataContractSerializer(typeof(T));

            serializer.WriteObject(memStr, objectToSerialize);
            // WriteObject leaves the position at the end of the stream, so rewinding is needed;
            // without it ReadToEnd would return an empty string.
            memStr.Seek(0, SeekOrigin.Begin);

            var sr = new StreamReader(memStr);
            return sr.ReadToEnd();
        }

        public static T DeserializeFromDataContractXml<T>(string xml)
        {
            // Null and empty input both throw here, so an empty stored XML never silently becomes
            // default(T).
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("xml");
            }

            T result = default(T);

            var xmlObject = DeserializeFromDataContractXml(xml, typeof(T));
            // A null result from ReadObject leaves default(T), which is null for reference types
            // such as Config.
            if (xmlObject != null)
            {
                result = (T)xmlObject;
            }

            return result;
        }

        public static object DeserializeFromDataContractXml(string xml, Type type)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("xml");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            DataContractSerializer dcs = new DataContractSerializer(type);
            using (StringReader stringReader = new StringReader(xml))
            {
                // DTDs are prohibited and the resolver is null, so the parser neither processes
                // DTDs nor fetches external resources while reading.
                using (XmlReader xmlReader = new XmlTextReader(stringReader) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                {
                    return dcs.ReadObject(xmlReader);
                }
            }
        }

        #endregion Methods
    }
}
