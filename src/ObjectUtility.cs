using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace CacheAPI
{
    public static class ObjectUtility
    {
        /// <summary>
        /// Serializes a serializable object to a byte array
        /// </summary>
        /// <param name="Value">The object to serialize.</param>
        /// <returns>The serialized bytes</returns>
        public static byte[] ObjectToByteArray(Object Value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, Value);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Deserializes a byte array back to the object it was made from
        /// </summary>
        /// <param name="Bytes">The serialized bytes, or null.</param>
        /// <returns>The object, or null when Bytes is null</returns>
        public static Object ByteArrayToObject(byte[] Bytes)
        {
            if (Bytes == null)
                return null;
            using (MemoryStream stream = new MemoryStream(Bytes))
                return new BinaryFormatter().Deserialize(stream);
        }

        /// <summary>
        /// Calculates the MD5 hash of an object's serialized bytes
        /// </summary>
        /// <param name="Value">The object to hash.</param>
        /// <returns>The hash as a hex string</returns>
        public static string CalculateMD5Hash(Object Value)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(ObjectToByteArray(Value))).Replace("-", "");
        }
    }
}
