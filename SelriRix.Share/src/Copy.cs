using System;
using System.IO;
using System.Runtime.Serialization;

namespace SelriRix.Share
{
    // Deep copies of DataContract objects by a serialization round trip.
    // Only DataMembers survive the copy; callbacks and other runtime state are dropped.
    public static class Copy
    {
        // Serialize an object to a byte array using DataContractSerializer
        public static byte[] ConvertToByteArray<T>(T obj)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                return stream.ToArray();
            }
        }

        // Deserialize a byte array into target
        public static void FromByteArray<T>(byte[] data, ref T target)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream(data))
            {
                target = (T)serializer.ReadObject(stream);
            }
        }

        // Deep copy a DataContract object
        public static T DeepCopyDataContract<T>(T obj)
        {
            T copy = default(T);
            FromByteArray(ConvertToByteArray(obj), ref copy);
            return copy;
        }
    }
}
