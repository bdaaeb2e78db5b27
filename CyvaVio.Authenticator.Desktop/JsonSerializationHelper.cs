/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, going through a memory
 * stream.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using CyvaVio.Authenticator.Desktop.SecurityAndAuthServices;

namespace CyvaVio.Authenticator.Desktop
{
    internal static class JsonSerializationHelper
    {
        internal static string JSONSerialize<T>(T obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                ser.WriteObject(ms, obj);
                // Rewinds the stream so the reader starts at the written JSON rather than at its
                // end.
                ms.Position = 0;

                using (StreamReader reader = new StreamReader(ms))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        internal static T JSONDeserialize<T>(string jsonString)
        {
            // The text is encoded as UTF-8 bytes for the serializer; a null string makes GetBytes
            // throw.
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                return (T)ser.ReadObject(ms);
            }
        }
    }
}
