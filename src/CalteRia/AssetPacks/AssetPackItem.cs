/*
 * Holds one pair of original and replacement file paths for an asset pack, with attributes that
 * describe how each path is edited and serialized. Setting either path stores the value, then
 * raises change events through NotifyPropertyChanged for the derived ItemLabel and for the path
 * itself.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.Attributes;
using CalteRia.Data;

namespace CalteRia.AssetPacks
{
    [Serializable]
    [SyrirenSerializable]
    public class AssetPackItem : IEditorListItem, INotifyPropertyChanged
    {
        [Category("Properties")]
        [FilePath("", "Asset File (*.*)|*.*")]
        public string OriginalPath
		{
			get => _originalPath;
            set
			{
				_originalPath = value;
                // ItemLabel is computed from both paths, so it has to be reported as changed
                // whenever either path is set.
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(ItemLabel)));
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(OriginalPath)));
				NotifyPropertyChanged(new PropertyChangedEventArgs("OriginalPath"));
            }
		}

        [Category("Properties")]
        [FilePath("", "Asset File (*.*)|*.*")]
        public string ReplacementPath
        {
            get => _replacementPath;
            set
            {
                _replacementPath = value;
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(ItemLabel)));
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(ReplacementPath)));
                NotifyPropertyChanged(new PropertyChangedEventArgs("ReplacementPath"));
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public string ItemLabel => "\"" + OriginalPath + "\" -> \"" + ReplacementPath + "\"";

        /// <summary>
        /// Both start empty, so a new item's label reads "" -&gt; "".
        /// </summary>
        private string _originalPath = "";
		private string _replacementPath = "";

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(PropertyChangedEventArgs args)
		{
			// With no subscribers, this call does nothing.
			PropertyChanged?.Invoke(this, args);
		}
    }
}
