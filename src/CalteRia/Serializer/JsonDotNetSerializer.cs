/*
 * Turns objects into indented JSON and back with one shared Json.NET serializer, and
 * zlib-compresses JSON streams. Every error passes through one handler that counts and logs it,
 * and the read calls compare that count before and after to report success. Whether the handler
 * swallows an error or lets it throw depends on a flag that only the typed Deserialize sets, and
 * only for the length of its call.
 */
using System;
using System.IO;
using Ionic.Zlib;
using Newtonsoft.Json;
using NLog;

namespace CalteRia.Serializer
{
    /// <summary>
    /// JSON through Json.NET, each object tagged with "$type": "Namespace.Type, Assembly" so that
    /// derived types read back as themselves.
    /// </summary>
    public class JsonDotNetSerializer : IJsonSerialiser
    {
        static Logger _log = LogManager.GetCurrentClassLogger();

        readonly JsonSerializer _serializer;

        public int ErrorCount { get; private set; }

        public JsonDotNetSerializer()
        {
            // Auto writes "$type" only where an object's runtime type differs from its declared
            // type; Replace makes values read from the file replace any collections or objects a
            // constructor already set, rather than adding to them.
            _serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                Formatting = Formatting.Indented,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                Converters =
                {
                    new ColorConverter(), new VectorConverter(), new RectangleConverter(), new TilesConverter(),
                    new DifficultyVarConverter(), new MultiplayerVarConverter(), new TypeConverters.GameObjectHandleTypeConverter(),
                    new GameObject2dConverter()
                },
                Error = (sender, args) =>
                {
                    ErrorCount++;
                    _log.Error(args.ErrorContext.Error, "JSON error at {0}", args.ErrorContext.Path);
                    // A handled error lets Json.NET skip the bad value and carry on; an unhandled
                    // one throws out of the current call.
                    args.ErrorContext.Handled = !_throwOnError;
                }
            });
        }

        bool _throwOnError;

        public bool Serialize(object obj, Stream stream)
        {
            var writer = new StreamWriter(stream);
            // Declaring the root as object makes Auto tag the root with "$type", so reading it
            // back as object rebuilds the right type.
            _serializer.Serialize(writer, obj, typeof(object));
            // The writer is not disposed, so the caller's stream stays open; Flush pushes its
            // buffered text into that stream.
            writer.Flush();
            return true;
        }

        public bool Deserialize(out object obj, Stream stream, bool canThrow = false)
        {
            return Deserialize(out obj, stream, typeof(object), canThrow);
        }

        /// <summary>Reads an object of the type; a "$type" in the file may name a type derived from it.</summary>
        public bool Deserialize(out object obj, Stream stream, Type type, bool canThrow)
        {
            int errors = ErrorCount;
            _throwOnError = canThrow;
            try
            {
                using (var reader = new JsonTextReader(new StreamReader(stream)) { CloseInput = false })
                {
                    obj = _serializer.Deserialize(reader, type);
                }
            }
            finally
            {
                // This runs even when reading throws, so later Serialize and Populate calls go
                // back to handling their errors.
                _throwOnError = false;
            }
            // If ErrorCount was 3 and one value failed to read, the count ends at 4 and this
            // returns false, even though obj may hold a partly read object.
            return obj != null && ErrorCount == errors;
        }

        public bool Populate(object obj, Stream stream)
        {
            int errors = ErrorCount;
            using (var reader = new JsonTextReader(new StreamReader(stream)) { CloseInput = false })
            {
                _serializer.Populate(reader, obj);
            }
            return ErrorCount == errors;
        }

        /// <summary>zlib-compresses the JSON (a .json file becomes a .zjson file).</summary>
        public bool Compress(Stream inStream, Stream outStream)
        {
            // The true argument leaves outStream open; disposing the zlib stream writes its last
            // compressed block.
            using (var zlib = new ZlibStream(outStream, CompressionMode.Compress, true))
            {
                inStream.CopyTo(zlib);
            }
            return true;
        }
    }
}
