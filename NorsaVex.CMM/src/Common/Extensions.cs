using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Serialization;

namespace NorsaVex.CMM.Common
{
    /// <summary>
    /// Helper methods to extend selected types of objects.
    /// </summary>
    internal static class Extensions
    {
        private static readonly ConcurrentDictionary<string, XmlSerializer> Serializers =
            new ConcurrentDictionary<string, XmlSerializer>();

        private static XmlSerializer GetSerializer(Type type, Type[] knownTypes)
        {
            string key = type.AssemblyQualifiedName;
            if (knownTypes != null)
            {
                foreach (Type t in knownTypes)
                {
                    key += "|" + (t == null ? string.Empty : t.AssemblyQualifiedName);
                }
            }

            return Serializers.GetOrAdd(key, k => new XmlSerializer(type, knownTypes));
        }
        /// <summary>
        /// Serializes any object to byte array in a given format.
        /// </summary>
        /// <param name="graph">Object to serialize.</param>
        /// <param name="knownTypes">Any derived types belonging to the object.</param>
        /// <returns>Byte array containing serialized object.</returns>
        public static byte[] ToBytes(this object graph, params Type[] knownTypes)
        {
            // XmlSerializer writes through the stream; ToArray still works after Flush and returns
            // all written bytes regardless of position.
            using (MemoryStream stream = new MemoryStream())
            {
                // The runtime type of graph is used, so a null graph throws here; derived members
                // still need knownTypes.
                XmlSerializer serializer = GetSerializer(graph.GetType(), knownTypes);
                serializer.Serialize(stream, graph);
                stream.Flush();

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Instantiates object from byte array given the specific format.
        /// </summary>
        /// <typeparam name="T">Type of the object to deserialize.</typeparam>
        /// <param name="value">Byte array containing serialized object.</param>
        /// <param name="knownTypes">Any derived types belonging to the object.</param>
        /// <returns>Unserialized object.</returns>
        public static T ToObj<T>(this byte[] value, params Type[] knownTypes)
        {
            // The stream reads the given array directly; a null array throws before
            // deserialization.
            using (MemoryStream stream = new MemoryStream(value))
            {
                // knownTypes must match those passed to ToBytes, or derived elements fail to
                // deserialize.
                XmlSerializer serializer = GetSerializer(typeof(T), knownTypes);
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
