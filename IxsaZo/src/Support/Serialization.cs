/*
 * Extension methods that turn any object into a UTF-8 string with the data contract serializers,
 * as XML or as JSON, and read such a string back into an object. Each call builds a new serializer
 * for the type argument T, not for the object's runtime type. The two readers return null for
 * null, empty or whitespace text rather than handing it to the serializer.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace IxsaZo.Support
{
    public static class Serialization
    {
        public static string ToXML<T>(this T obj)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(typeof(T)).WriteObject(stream, obj);
                var buffer = stream.ToArray();
                // ToArray copies only the bytes the serializer wrote, and they are decoded as
                // UTF-8 to form the returned text.
                return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
            }
        }

        public static T FromXML<T>(this string xml) where T : class
        {
            if (string.IsNullOrWhiteSpace(xml))
                return null;

            // The text is encoded back to UTF-8 bytes because the serializer reads from a stream,
            // so this mirrors the encoding used by ToXML.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
            }
        }

        public static string ToJson<T>(this T obj)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, obj);
                var buffer = stream.ToArray();
                return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
            }
        }

        public static T FromJson<T>(this string json) where T : class
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;

            // Same path as FromXML, but the bytes are read as JSON by the JSON data contract
            // serializer.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
