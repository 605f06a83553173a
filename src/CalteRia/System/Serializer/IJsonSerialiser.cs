/*
 * Stream-based JSON contract: serialize, deserialize, populate an existing object, and compress,
 * each returning a bool, plus an error count.
 */
using System.IO;

namespace CalteRia.System.Serializer
{
	public interface IJsonSerialiser
	{
		bool Serialize(object obj, Stream stream);

		bool Deserialize(out object obj, Stream stream, bool canThrow = false);

		bool Populate(object obj, Stream stream);

		bool Compress(Stream inStream, Stream outStream);

		#region props

		int ErrorCount { get; }

		#endregion
	}
}
