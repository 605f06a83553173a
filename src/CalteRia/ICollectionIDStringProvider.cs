/*
 * Provider for string collection IDs: creates IDs, lists values, checks supported types, and
 * raises UpdatedList.
 */
using System;
using System.Collections.Generic;

namespace CalteRia
{
	public interface ICollectionIDStringProvider
	{
		CollectionIDString CreateID(CollectionIDString source, string id);
		IEnumerable<string> GetValues(CollectionIDString source);
		bool IsIDTypeSupported(Type type);
		bool TryGetGenericID(Type type, out Type resultType);

		event EventHandler UpdatedList;
	}
}
