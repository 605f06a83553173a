/*
 * Wraps a typed item list so that an editor can drive it through the untyped IEditorList interface
 * and be told of every change. Add and Insert hook the item's PropertyChanged, so an edit to an
 * item is raised again on the list under that item's property name. Clear, Add, Insert and Remove
 * raise a change named Items. Lists filled another way, for example by loading, need
 * InitEditorNotifications called once so that the items already present are hooked.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using CalteRia.Attributes;

namespace CalteRia.Data
{
    public abstract class EditorList<T> : IEditorList, INotifyPropertyChanged where T : IEditorListItem, new()
    {
        /// <summary>
        /// Items is abstract, so this assignment runs the derived class's setter before the derived
        /// constructor body has executed.
        /// </summary>
        public EditorList()
        {
            Items = new List<T>();
        }

        public abstract List<T> Items { get; set; }


        #region IEditorList
        public event PropertyChangedEventHandler PropertyChanged;

        #region IEditorList properties
        IList IEditorList.Items => Items;
        #endregion

        #region IEditorList methods
        IEditorListItem IEditorList.CreateAndAddItem()
        {
            return CreateAndAddItem();
        }

        void IEditorList.Add(IEditorListItem item)
        {
            // The explicit cast throws InvalidCastException when the item is not a T. Insert and
            // Remove below behave the same way.
            Add((T)item);
        }

        void IEditorList.Insert(int index, IEditorListItem item)
        {
            Insert(index, (T)item);
        }

        void IEditorList.Remove(IEditorListItem item)
        {
            Remove((T)item);
        }
        #endregion

        #region Other
        /// <summary>
        /// Each call adds one more handler per item, so calling it twice makes each item change
        /// report twice.
        /// </summary>
        public void InitEditorNotifications()
        {
            foreach (T item in Items)
            {
                item.PropertyChanged += ItemPropertyChanged;
            }
        }

        void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);
        }
        #endregion
        #endregion


        #region Operations
        public void Clear()
        {
            Items.Clear();

            NotifyItemsChanged();
        }

        /// <summary>
        /// Relies on the new() constraint, then goes through Add so the item is hooked and Items is
        /// notified.
        /// </summary>
        public T CreateAndAddItem()
        {
            T item = new T();

            Add(item);

            return item;
        }

        public void Add(T item)
        {
            Items.Add(item);

            item.PropertyChanged += ItemPropertyChanged;

            NotifyItemsChanged();
        }

        public void Insert(int index, T item)
        {
            Items.Insert(index, item);

            item.PropertyChanged += ItemPropertyChanged;

            NotifyItemsChanged();
        }

        public void Remove(T item)
        {
            Items.Remove(item);

            NotifyItemsChanged();
        }


        protected void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Listeners react to structural changes through the property name Items, distinct from
        /// names forwarded from item edits.
        /// </summary>
        protected void NotifyItemsChanged()
        {
            NotifyPropertyChanged(nameof(Items));
        }
        #endregion
    }
}
