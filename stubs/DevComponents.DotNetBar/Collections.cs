// Stand-in for DevComponents.DotNetBar: the item, bar and context-menu collections (name-keyed lists).
using System;
using System.Collections;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>Ordered list of items, reachable by index or by item name.</summary>
    public class SubItemsCollection : BaseCollection, IList
    {
        private readonly ArrayList list = new ArrayList();
        internal BaseItem OwnerItem;

        public SubItemsCollection() { }
        internal SubItemsCollection(BaseItem owner) { OwnerItem = owner; }

        protected override ArrayList List { get { return list; } }

        public BaseItem this[int index] { get { return (BaseItem)list[index]; } }
        public BaseItem this[string name] { get { int i = IndexOf(name); return i < 0 ? null : (BaseItem)list[i]; } }
        object IList.this[int index] { get { return list[index]; } set { throw new NotSupportedException(); } }
        bool IList.IsFixedSize { get { return false; } }
        bool IList.IsReadOnly { get { return false; } }

        public int Add(BaseItem item) { Insert(list.Count, item); return list.Count - 1; }
        public void Add(BaseItem item, int index) { Insert(index, item); }
        int IList.Add(object value) { return Add((BaseItem)value); }
        public void AddRange(BaseItem[] items) { foreach (BaseItem item in items) Add(item); }

        public void Insert(int index, BaseItem item)
        {
            list.Insert(index, item);
            item.Parent = OwnerItem;
            Changed();
        }
        void IList.Insert(int index, object value) { Insert(index, (BaseItem)value); }

        public bool Contains(string name) { return IndexOf(name) >= 0; }
        public bool Contains(BaseItem item) { return list.Contains(item); }
        bool IList.Contains(object value) { return list.Contains(value); }

        public int IndexOf(string name)
        {
            for (int i = 0; i < list.Count; i++)
                if (((BaseItem)list[i]).Name == name) return i;
            return -1;
        }
        public int IndexOf(BaseItem item) { return list.IndexOf(item); }
        int IList.IndexOf(object value) { return list.IndexOf(value); }

        public void Remove(BaseItem item) { int i = list.IndexOf(item); if (i >= 0) RemoveAt(i); }
        public void Remove(string name) { int i = IndexOf(name); if (i >= 0) RemoveAt(i); }
        public void Remove(int index) { RemoveAt(index); }
        void IList.Remove(object value) { Remove((BaseItem)value); }

        public void RemoveAt(int index)
        {
            BaseItem item = (BaseItem)list[index];
            list.RemoveAt(index);
            if (item.Parent == OwnerItem) item.Parent = null;
            Changed();
        }

        public void Clear()
        {
            while (list.Count > 0) RemoveAt(list.Count - 1);
        }

        public void CopyTo(BaseItem[] array, int index) { list.CopyTo(array, index); }

        private void Changed()
        {
            if (OwnerItem != null) OwnerItem.OnSubItemsChanged();
        }
    }

    /// <summary>The bars of a manager, reachable by index or by bar name (null when absent).</summary>
    public class Bars : BaseCollection
    {
        private readonly ArrayList list = new ArrayList();
        private readonly DotNetBarManager owner;

        internal Bars(DotNetBarManager owner) { this.owner = owner; }

        protected override ArrayList List { get { return list; } }

        public Bar this[int index] { get { return (Bar)list[index]; } }
        public Bar this[string name]
        {
            get
            {
                foreach (Bar bar in list) if (bar.Name == name) return bar;
                return null;
            }
        }

        public int Add(Bar bar)
        {
            list.Add(bar);
            bar.Owner = owner;
            owner.PlaceBar(bar);
            return list.Count - 1;
        }

        public bool Contains(string name) { return this[name] != null; }
        public bool Contains(Bar bar) { return list.Contains(bar); }
        public int IndexOf(Bar bar) { return list.IndexOf(bar); }

        public void Clear()
        {
            while (list.Count > 0) Remove((Bar)list[list.Count - 1]);
        }

        public void Remove(Bar bar)
        {
            list.Remove(bar);
            DockSite site = bar.DockedSite;
            if (bar.Parent != null) bar.Parent.Controls.Remove(bar);
            if (site != null) site.Arrange();
            bar.Owner = null;
        }
    }

    /// <summary>The context menus of a manager: popup items reachable by name.</summary>
    public class ContextMenusCollection : BaseCollection
    {
        private readonly ArrayList list = new ArrayList();
        private readonly DotNetBarManager owner;

        internal ContextMenusCollection(DotNetBarManager owner) { this.owner = owner; }

        protected override ArrayList List { get { return list; } }

        public BaseItem this[int index] { get { return (BaseItem)list[index]; } }
        public BaseItem this[string name]
        {
            get
            {
                foreach (BaseItem item in list) if (item.Name == name) return item;
                return null;
            }
        }

        public int Add(BaseItem item) { list.Add(item); item.OwnerManager = owner; return list.Count - 1; }
        public bool Contains(string name) { return this[name] != null; }
        public void Remove(BaseItem item) { list.Remove(item); }
        public void Clear() { list.Clear(); }
    }

    /// <summary>Shortcuts of an item or the manager.</summary>
    public class ShortcutsCollection : CollectionBase
    {
        public eShortcut this[int index] { get { return (eShortcut)List[index]; } }
        public int Add(eShortcut shortcut) { return List.Add(shortcut); }
        public void Remove(eShortcut shortcut) { List.Remove(shortcut); }
        public bool Contains(eShortcut shortcut) { return List.Contains(shortcut); }
    }
}
