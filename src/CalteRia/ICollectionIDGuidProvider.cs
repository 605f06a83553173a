/*
 * Provider for Guid-based collection IDs: creates IDs by name, lists value names optionally per
 * property, resolves a Guid to its name, and checks supported ID types and their generic form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalteRia
{
	public interface ICollectionIDGuidProvider
	{
		bool CacheList { get; }

		CollectionIDGuid CreateID(CollectionIDGuid source, string name);
		IEnumerable<string> GetValues(CollectionIDGuid source, PropertyDescriptor property = null);
		string GetName(CollectionIDGuid source, Guid id);
		bool IsIDTypeSupported(Type type);
		bool TryGetGenericID(Type type, out Type resultType);
	}
}
