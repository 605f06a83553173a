/*
 * Enumerates the four value kinds an attribute can hold, each with an explicit integer code.
 */
using System;

namespace Epic.OnlineServices
{
	public enum AttributeType
	{
		Boolean = 0,

		Int64 = 1,

		Double = 2,

		String = 3
	};
}
