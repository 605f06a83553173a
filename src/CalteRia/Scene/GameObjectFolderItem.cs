/*
 * A tree node for an editor hierarchy that is either a named folder or a reference to a 2D game
 * object, chosen by whether its stored id is empty. Name, visibility and lock state pass through
 * to the resolved game object when there is one and fall back to the node's own fields otherwise.
 * Selection and editor rendering walk up the parent chain. Parent links are excluded from XML
 * serialization, and SetParent rebuilds them recursively while placing the node in its parent's
 * list or in the active scene's root list.
 */
using CalteRia.Graphics;
using PropertyChanged;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace CalteRia.Scene
{
    public class GameObjectFolderItem : INotifyPropertyChanged
    {
        private string _foldername = "";
        /// <summary>
        /// An empty id marks this node as a folder; any other value marks it as a game-object node.
        /// </summary>
        private Guid _guid = Guid.Empty;
        private ObservableCollection<GameObjectFolderItem> _children = new ObservableCollection<GameObjectFolderItem>();
        private bool _expanded = true;
        /// <summary>
        /// Cache for the resolved game object, filled on first read of GameObject.
        /// </summary>
        private GameObject2d _go;
        private GameObjectFolderItem _parent;
        private bool _hidden = false;
        private bool _locked = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public GameObjectFolderItem() { }

        public GameObjectFolderItem(string foldername, GameObjectFolderItem parent)
        {
            FolderName = foldername;
            Parent = parent;
        }

        public GameObjectFolderItem(GameObject2d go, GameObjectFolderItem parent)
        {
            Parent = parent;
            GameObjectID = go.Id;
            this.GameObject = go;
        }

        public string FolderName { get { return _foldername; } set { _foldername = value; OnPropertyChanged(nameof(Name)); OnPropertyChanged(nameof(FolderName)); } }
        /// <summary>
        /// Changing the id can flip the node between folder and game object, so every property
        /// derived from that choice is re-announced.
        /// </summary>
        public Guid GameObjectID { get { return _guid; } set { _guid = value; OnPropertyChanged(nameof(GameObject)); OnPropertyChanged(nameof(Name)); OnPropertyChanged(nameof(Visible)); OnPropertyChanged(nameof(Locked)); OnPropertyChanged(nameof(IsFolder)); OnPropertyChanged(nameof(IsGameObject)); OnPropertyChanged(nameof(IconPath)); OnPropertyChanged(nameof(GameObjectID)); } }
        [XmlIgnore]
        public GameObjectFolderItem Parent { get { return _parent; } private set { _parent = value; OnPropertyChanged(nameof(Parent)); } }
        [XmlIgnore]
        public GameObject2d GameObject {
            get {
                // Resolves through the active scene's registry; if that yields null, the cache
                // stays empty and the lookup runs again on the next read.
                if(_go == null) { _go = Scene2d.Active.Registry.Resolve(GameObjectID); }
                return _go;
            }
            private set { _go = value; OnPropertyChanged(nameof(Name)); OnPropertyChanged(nameof(Visible)); OnPropertyChanged(nameof(Locked)); OnPropertyChanged(nameof(GameObject)); } }
        public ObservableCollection<GameObjectFolderItem> Items { get { return _children; } set { _children = value; OnPropertyChanged(nameof(Items)); } }
        [XmlIgnore]
        public string Name { get { return IsFolder || GameObject == null ? FolderName : GameObject.Name; } set { if(IsFolder || GameObject == null) { FolderName = value; } else { GameObject.Name = value; } OnPropertyChanged(nameof(Name)); } }
        [XmlIgnore]
        public bool IsExpanded { get { return _expanded; } set { _expanded = value; OnPropertyChanged(nameof(IsExpanded)); } }
        [XmlIgnore]
        public bool Visible { get { return IsFolder || GameObject == null ? !_hidden : !GameObject.EditorHidden; } set { if (IsFolder || GameObject == null) { _hidden = !value; OnPropertyChanged(nameof(Visible)); } else { GameObject.EditorHidden = !value; } } }
        [XmlIgnore]
        public bool Locked { get { return IsFolder || GameObject == null ? _locked : GameObject.Locked; } set { if (IsFolder || GameObject == null) { _locked = value; OnPropertyChanged(nameof(Locked)); } else { GameObject.Locked = value; } } }
        [XmlIgnore]
        public bool IsFolder { get { return GameObjectID == Guid.Empty; } }
        [XmlIgnore]
        public bool IsGameObject { get { return !IsFolder; } }
        [XmlIgnore]
        public string IconPath { get { return IsFolder ? "/SyrirenEditor;component/Images/ico_folder.png" : "/SyrirenEditor;component/Images/ico_actor.png"; } }

        /// <summary>
        /// False if this node or any ancestor is locked; otherwise the result is the root's
        /// ShouldRenderEditor, which checks only the root's own visibility.
        /// </summary>
        public bool CanSelect()
        {
            if (Locked) { return false; }
            if (Parent != null) { return Parent.CanSelect(); }
            return ShouldRenderEditor();
        }

        /// <summary>
        /// True only when this node and every ancestor are visible; one hidden folder hides
        /// everything beneath it.
        /// </summary>
        public bool ShouldRenderEditor()
        {
            if (!Visible) { return false; }
            return Parent == null ? true : Parent.ShouldRenderEditor();
        }

        public void SetExpanded(bool value, bool withChild = true)
        {
            IsExpanded = value;
            if (withChild)
            {
                foreach(var item in Items)
                {
                    item.SetExpanded(value, withChild);
                }
            }
        }

        /// <summary>
        /// A null parent means the node belongs in the active scene's root list.
        /// </summary>
        public void SetParent(GameObjectFolderItem parent, int index = -1)
        {
            this.Parent = parent;
            ObservableCollection<GameObjectFolderItem> parentList = parent == null ? Scene2d.Active.GOFolder : parent.Items;
            // The Contains check keeps the node from being added twice, and an index of -1 appends
            // it. The node is not removed from any previous list.
            if(!parentList.Contains(this))
            {
                if(index >= 0)
                    parentList.Insert(index, this);
                else
                    parentList.Add(this);
            }
            // Children already sit in Items, so this pass only resets their Parent links.
            foreach (var item in Items)
            {
                item.SetParent(this, -1);
            }
        }


        public void AddFolder(string foldername)
        {
            // The new folder gets this node as its parent through the constructor.
            Items.Add(new GameObjectFolderItem(foldername, this));
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler means the null check and the call use the same delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
