/*
 * Editor list item that raises property changes and exposes a label.
 */
using System.ComponentModel;

namespace CalteRia.Data
{
	public interface IEditorListItem : INotifyPropertyChanged
	{
		string ItemLabel { get; }
	}
}
