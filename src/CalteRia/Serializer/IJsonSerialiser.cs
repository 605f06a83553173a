using System.IO;
using System.Linq;

namespace CalteRia.Serializer
{
    /// <summary>
    /// Serializer for json files
    /// </summary>
    public interface IJsonSerialiser
    {
        /// <summary>
        /// Json serializes a generic object to a Stream.
        /// </summary>
        /// <param name="obj"> The object to serialize from </param>
        /// <param name="stream">The resulting json string</param>
        bool Serialize(object obj, Stream stream);

        /// <summary>
        /// Json deserializes a generic object from a stream
        /// </summary>
        /// <param name="obj"> The generic object created from the stream</param>
        /// <param name="stream"> The json string to serialize from</param>
        /// <param name="canThrow"> </param>
        bool Deserialize(out object obj, Stream stream, bool canThrow = false);

        /// <summary>
        /// Json serializes a generic object from a stream
        /// </summary>
        /// <param name="obj">The generic object to serialize into</param>
        /// <param name="stream">The json string to serialize to</param>
        bool Populate(object obj, Stream stream);

        /// <summary>
        /// Compresses the json read from one stream into another stream
        /// </summary>
        /// <param name="inStream">The json to compress</param>
        /// <param name="outStream">The compressed result</param>
        bool Compress(Stream inStream, Stream outStream);
        
        /// <summary>
        /// Number of errors so far; check it after a call to see whether anything failed.
        /// </summary>
        int ErrorCount { get; }
    }
}
