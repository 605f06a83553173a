using System.Collections;
using System.ComponentModel;

namespace CalteRia.Data
{
	/// <summary>
	/// An editor list is a list object that is compliant across the engine
	/// and both of its editors, so that its items can be manipulated from
	/// all of the editors. The main reason behind this is that Forms
	/// cannot use IList objects, so there needed to be something that
	/// allows connectivity between WPF and Forms.
	/// </summary>
	public interface IEditorList : INotifyPropertyChanged
	{
		// Items contain all of the items, but are only exposed as an
		// IList.
		IList Items { get; }

		// The order of operations should be used in this order; the
		// editor should call this to enable auto-updates, and listen
		// to property changes of individual IEditorListItems.
		void InitEditorNotifications();

		void Clear();
		/// <summary>
		/// Returns the item it created and added, so callers do not build one themselves.
		/// </summary>
		IEditorListItem CreateAndAddItem();
		
		void Add(IEditorListItem item);
		void Remove(IEditorListItem item);
		/// <summary>
		/// index is a position in Items, from 0 to Items.Count inclusive, as with IList.Insert.
		/// </summary>
		void Insert(int index, IEditorListItem item);
	}
}
