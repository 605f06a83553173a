/*
 * Converts a string into an object of a requested type; CanConvert tells which target types it
 * handles.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CalteRia.System.Networking;
using Syriren.Extensions;

namespace CalteRia.System.Serializer
{
	public interface IStringConverter
	{
		object FromString(string value, Type objectType);

		bool CanConvert(Type objectType);
	}
}
