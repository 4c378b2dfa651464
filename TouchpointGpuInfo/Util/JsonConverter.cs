/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, so types must follow
 * data-contract serialization rules. Both directions go through a MemoryStream and use UTF-8.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace TouchpointGpuInfo.Util
{
    class JsonConverter
    {
        /// <summary>
        /// The serializer writes UTF-8 bytes into the stream, and these are decoded back into a
        /// string. There is no catch, so serialization exceptions reach the caller.
        /// </summary>
        public static string SerializeObject<T>(T obj)
        {
            string result = string.Empty;
            MemoryStream memoryStream = null;
            try
            {
                using (memoryStream = new MemoryStream())
                {
                    DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(T));
                    dataContractJsonSerializer.WriteObject(memoryStream, obj);

                    byte[] data = memoryStream.ToArray();
                    result = Encoding.UTF8.GetString(data, 0, data.Length);
                }
            }
            finally
            {
                if (memoryStream != null)
                    memoryStream.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Encodes input as UTF-8 and reads an object of type T from it. Malformed JSON raises an
        /// exception that reaches the caller, because nothing here catches it.
        /// </summary>
        public static T DeserializeObject<T>(string input)
        {
            T result = default(T);
            MemoryStream memoryStream = null;
            try
            {
                using (memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(input)))
                {
                    DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(T));
                    result = (T)dataContractJsonSerializer.ReadObject(memoryStream);
                }
            }
            finally
            {
                if (memoryStream != null)
                    memoryStream.Dispose();
            }

            return result;
        }
    }
}
