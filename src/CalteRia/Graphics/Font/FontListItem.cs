using CalteRia.Attributes;
using CalteRia.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Graphics.Font
{
    /// <summary>
    /// An entry in the font list used to load in fonts to the font manager.
    /// It is a class instead of just an entry in it bacause its properties
    /// are auto serialized by the editor tools.
    /// </summary>
    [SyrirenSerializable]
    public class FontListItem : IEditorListItem, INotifyPropertyChanged
    {
        /// <summary>
        /// The path to the font.
        /// </summary>
        [FilePath("Fonts\\", "JSON (.json)|*.json")]
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Path"));
                // The label is the file name with everything from the last "Settings" cut off, so
                // "TitleSettings" becomes "Title". FontManager trims the same way, so labels match
                // font names.
                _itemLabel = Helper.PathManager.GetFilename(value, true);

                int index = _itemLabel.LastIndexOf("Settings");
                if (index >= 0)
                { _itemLabel = _itemLabel.Remove(index); }

                // Covers an empty path, or a name that begins with "Settings".
                if (string.IsNullOrEmpty(_itemLabel))
                {
                    _itemLabel = "New Font";
                }

                // Path is raised a second time here. Listeners on the first event read ItemLabel
                // before it was updated, and only this second event sees the new label.
                if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("Path")); }
            }
        }

        /// <summary>
        /// The item's name in a list displaying font list items.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string ItemLabel
        {
            get
            {
                return _itemLabel;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string _path = "";
        private string _itemLabel = "";

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="eventArgs">The arguments of the event.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }
}
