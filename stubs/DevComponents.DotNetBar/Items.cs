// Stand-in for DevComponents.DotNetBar: bar items (BaseItem and its kinds). Each item keeps its own state and,
// when a bar or popup shows it, makes a WinForms ToolStripItem view of itself; clicking the view raises the
// item's Click and the owning DotNetBarManager's ItemClick, with the item as sender.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>A control that shows a collection of items (bar, navigation bar, side bar, ButtonX popup).</summary>
    internal interface IItemHost
    {
        BaseItem Root { get; }
        DotNetBarManager Manager { get; }
        void ItemsChanged();
    }

    /// <summary>The invisible parent of the items of a host control.</summary>
    internal sealed class ItemContainerRoot : BaseItem
    {
        public override bool IsContainer { get { return true; } }
    }

    public class BaseItem : Component
    {
        private string name = "";
        private string text = "";
        private bool enabled = true;
        private bool visible = true;
        private bool beginGroup;
        private Control containerControl;
        private readonly SubItemsCollection subItems;
        private ShortcutsCollection shortcuts;
        private string tooltip;
        private eItemAlignment itemAlignment;
        internal DotNetBarManager OwnerManager;
        internal ToolStripItem View;

        public BaseItem() { subItems = new SubItemsCollection(this); }
        public BaseItem(string name) : this() { this.name = name ?? ""; }
        public BaseItem(string name, string text) : this(name) { this.text = text ?? ""; }

        public event EventHandler Click;

        public string Name { get { return name; } set { name = value ?? ""; if (View != null) View.Name = name; } }
        public virtual string Text { get { return text; } set { text = value ?? ""; if (View != null) View.Text = text; } }
        public virtual bool Enabled { get { return enabled; } set { enabled = value; if (View != null) View.Enabled = value; } }
        public virtual bool Visible { get { return visible; } set { visible = value; if (View != null) View.Visible = value; } }
        /// <summary>
        /// Setting BeginGroup on an item that is already shown changes nothing on screen here,
        /// because FillDropDown adds the separator only when it rebuilds the list; the library
        /// redraws the group line at once.
        /// </summary>
        public bool BeginGroup { get { return beginGroup; } set { beginGroup = value; } }
        public string Tooltip { get { return tooltip; } set { tooltip = value; if (View != null) View.ToolTipText = value; } }
        public object Tag { get; set; }
        public eOrientation Orientation { get; set; }

        /// <summary>Far puts the item at the right end of its bar.</summary>
        public eItemAlignment ItemAlignment
        {
            get { return itemAlignment; }
            set { itemAlignment = value; if (View != null) View.Alignment = ViewAlignment(); }
        }

        private ToolStripItemAlignment ViewAlignment()
        {
            return itemAlignment == eItemAlignment.Far ? ToolStripItemAlignment.Right : ToolStripItemAlignment.Left;
        }

        public BaseItem Parent { get; internal set; }
        public SubItemsCollection SubItems { get { return subItems; } }
        public virtual bool IsContainer { get { return false; } }
        public ShortcutsCollection Shortcuts { get { return shortcuts ?? (shortcuts = new ShortcutsCollection()); } }

        /// <summary>The control that shows this item: the bar of the item or of its topmost parent.</summary>
        public Control ContainerControl
        {
            get { return containerControl ?? (Parent != null ? Parent.ContainerControl : null); }
            set { containerControl = value; }
        }

        /// <summary>Whether the item's popup is open.</summary>
        public bool Expanded
        {
            get { ToolStripDropDownItem d = View as ToolStripDropDownItem; return d != null && d.DropDown.Visible; }
            set
            {
                ToolStripDropDownItem d = View as ToolStripDropDownItem;
                if (d == null) return;
                if (value) d.ShowDropDown(); else d.HideDropDown();
            }
        }

        /// <summary>Bounds of the item's view in its bar; empty while the item is not shown.</summary>
        public Rectangle DisplayRectangle { get { return View != null ? View.Bounds : Rectangle.Empty; } }

        /// <summary>Raises Click as a mouse click would.</summary>
        public void RaiseClick() { RaiseClick(eEventSource.Code); }

        public virtual void RaiseClick(eEventSource source)
        {
            if (!enabled) return;
            if (Click != null) Click(this, EventArgs.Empty);
            DotNetBarManager manager = GetOwnerManager();
            if (manager != null) manager.OnItemClick(this);
        }

        internal DotNetBarManager GetOwnerManager()
        {
            for (BaseItem item = this; item != null; item = item.Parent)
            {
                if (item.OwnerManager != null) return item.OwnerManager;
                IItemHost host = item.containerControl as IItemHost;
                if (host != null) return host.Manager;
            }
            return null;
        }

        /// <summary>Whether the item is on screen now.</summary>
        public bool Displayed { get { return View != null && View.Visible; } }

        /// <summary>Lays the item's view out again after a change of its contents.</summary>
        public void RecalcSize()
        {
            if (View != null && View.Owner != null) View.Owner.PerformLayout();
        }

        /// <summary>A copy of the item and its sub items (names, texts and states).</summary>
        public virtual BaseItem Clone()
        {
            BaseItem copy = (BaseItem)Activator.CreateInstance(GetType());
            CopyToItem(copy);
            return copy;
        }

        /// <summary>The same copy as Clone.</summary>
        public BaseItem Copy()
        {
            return Clone();
        }

        protected virtual void CopyToItem(BaseItem copy)
        {
            copy.Name = Name;
            copy.Text = Text;
            copy.Enabled = Enabled;
            copy.Visible = Visible;
            copy.BeginGroup = BeginGroup;
            copy.Tooltip = Tooltip;
            copy.Tag = Tag;
            foreach (eShortcut s in Shortcuts) copy.Shortcuts.Add(s);
            foreach (BaseItem sub in SubItems) copy.SubItems.Add(sub.Clone());
        }

        internal virtual void OnSubItemsChanged()
        {
            IItemHost host = containerControl as IItemHost;
            if (host != null && host.Root == this) { host.ItemsChanged(); return; }
            ToolStripDropDownItem d = View as ToolStripDropDownItem;
            if (d != null) FillDropDown(d.DropDownItems, true);
        }

        /// <summary>Makes the WinForms view that shows this item in a menu (inMenu) or on a tool bar.</summary>
        internal ToolStripItem CreateView(bool inMenu)
        {
            View = MakeView(inMenu);
            View.Name = name;
            View.Text = text;
            View.Enabled = enabled;
            View.Visible = visible;
            View.ToolTipText = tooltip;
            View.Alignment = ViewAlignment();
            View.Tag = this;
            View.Click += delegate { RaiseClick(eEventSource.Mouse); };
            ToolStripDropDownItem d = View as ToolStripDropDownItem;
            if (d != null && SubItems.Count > 0)
            {
                FillDropDown(d.DropDownItems, true);
                d.DropDownOpening += delegate
                {
                    DotNetBarManager manager = GetOwnerManager();
                    if (manager != null) manager.OnPopupOpening(this);
                };
            }
            return View;
        }

        protected virtual ToolStripItem MakeView(bool inMenu)
        {
            return inMenu || SubItems.Count > 0 ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
        }

        /// <summary>Fills a strip or drop-down with views of the sub items, a separator before each group.</summary>
        internal void FillDropDown(ToolStripItemCollection target, bool inMenu)
        {
            target.Clear();
            foreach (BaseItem sub in SubItems)
            {
                if (sub.BeginGroup && target.Count > 0) target.Add(new ToolStripSeparator());
                target.Add(sub.CreateView(inMenu));
            }
        }

        public override string ToString() { return Name; }
    }

    /// <summary>An item that opens a popup: a menu of its sub items or a container control.</summary>
    public class PopupItem : BaseItem
    {
        private PopupContainerControl popupContainer;

        public PopupItem() { }
        public PopupItem(string name) : base(name) { }
        public PopupItem(string name, string text) : base(name, text) { }

        public event EventHandler PopupContainerLoad;
        public event EventHandler PopupContainerUnload;

        /// <summary>
        /// PopupSide is only stored in this stub, so drop-downs open where WinForms places them,
        /// while the library opens the popup on the chosen side.
        /// </summary>
        public ePopupType PopupType { get; set; }
        public ePopupSide PopupSide { get; set; }

        /// <summary>The control a Container popup shows; exists while the popup is open.</summary>
        public PopupContainerControl PopupContainerControl { get { return popupContainer; } }

        public void Popup(Point screenPoint) { PopupMenu(screenPoint); }

        /// <summary>A click on a container popup item opens its container under the mouse.</summary>
        public override void RaiseClick(eEventSource source)
        {
            if (Enabled && source == eEventSource.Mouse && SubItems.Count == 0
                && (PopupType == ePopupType.Container || PopupType == ePopupType.ContainerControl))
                PopupMenu(Control.MousePosition);
            base.RaiseClick(source);
        }

        /// <summary>Shows the sub items (or, for a Container popup, the loaded container) at a screen point.</summary>
        public void PopupMenu(Point screenPoint)
        {
            ToolStripDropDown dropDown = PopupType == ePopupType.Container || PopupType == ePopupType.ContainerControl
                ? MakeContainerDropDown() : MakeMenuDropDown();
            dropDown.Show(screenPoint);
        }

        private ToolStripDropDown MakeMenuDropDown()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            DotNetBarManager manager = GetOwnerManager();
            if (manager != null) manager.OnPopupOpening(this);
            FillDropDown(menu.Items, true);
            return menu;
        }

        private ToolStripDropDown MakeContainerDropDown()
        {
            popupContainer = new PopupContainerControl();
            popupContainer.ParentItem = this;
            DotNetBarManager manager = GetOwnerManager();
            if (PopupContainerLoad != null) PopupContainerLoad(this, EventArgs.Empty);
            if (manager != null) manager.OnPopupContainerLoad(this);
            ToolStripDropDown dropDown = new ToolStripDropDown();
            dropDown.Items.Add(new ToolStripControlHost(popupContainer));
            dropDown.Closed += delegate
            {
                if (PopupContainerUnload != null) PopupContainerUnload(this, EventArgs.Empty);
                if (manager != null) manager.OnPopupContainerUnload(this);
                popupContainer = null;
            };
            return dropDown;
        }

        protected override void CopyToItem(BaseItem copy)
        {
            base.CopyToItem(copy);
            ((PopupItem)copy).PopupType = PopupType;
            ((PopupItem)copy).PopupSide = PopupSide;
        }
    }

    /// <summary>A button or menu entry.</summary>
    public class ButtonItem : PopupItem
    {
        private bool isChecked;
        private Image image;
        private Icon icon;

        public ButtonItem() { }
        public ButtonItem(string name) : base(name) { }
        public ButtonItem(string name, string text) : base(name, text) { }

        public event EventHandler CheckedChanged;

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                SetViewChecked();
                if (value && OptionGroup != null && Parent != null)
                    foreach (BaseItem item in Parent.SubItems)
                        if (item != this && item is ButtonItem && ((ButtonItem)item).OptionGroup == OptionGroup)
                            ((ButtonItem)item).Checked = false;
                if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty);
            }
        }

        public Image Image { get { return image; } set { image = value; ApplyImage(); } }
        public Icon Icon { get { return icon; } set { icon = value; ApplyImage(); } }
        /// <summary>
        /// ImageIndex, ImagePosition and PressedImage are only stored in this stub, and ApplyImage
        /// shows Image or Icon alone; the library's ButtonItem takes ImageIndex from the owner's
        /// image list, places the image by ImagePosition and draws PressedImage while pressed.
        /// </summary>
        public int ImageIndex { get; set; } = -1;
        public eButtonStyle ButtonStyle { get; set; }
        public eImagePosition ImagePosition { get; set; }
        /// <summary>
        /// This stub never reads AutoCollapseOnClick, so a clicked menu entry closes its drop-down
        /// as WinForms does by default; in the library, false keeps the popup open after the click.
        /// </summary>
        public bool AutoCollapseOnClick { get; set; } = true;
        public Image PressedImage { get; set; }
        public string OptionGroup { get; set; }

        /// <summary>Shows the item highlighted as when the mouse is over it.</summary>
        public void InternalMouseEnter() { if (View != null) View.BackColor = SystemColors.Highlight; }

        /// <summary>Removes the mouse-over highlight.</summary>
        public void InternalMouseLeave() { if (View != null) View.ResetBackColor(); }

        protected override ToolStripItem MakeView(bool inMenu)
        {
            ToolStripItem view = base.MakeView(inMenu);
            ApplyImage(view);
            ToolStripMenuItem mi = view as ToolStripMenuItem;
            if (mi != null) mi.Checked = isChecked;
            ToolStripButton b = view as ToolStripButton;
            if (b != null) b.Checked = isChecked;
            return view;
        }

        private void SetViewChecked()
        {
            ToolStripMenuItem mi = View as ToolStripMenuItem;
            if (mi != null) mi.Checked = isChecked;
            ToolStripButton b = View as ToolStripButton;
            if (b != null) b.Checked = isChecked;
        }

        private void ApplyImage() { if (View != null) ApplyImage(View); }

        /// <summary>Shows the image (or icon); a tool bar button with an image and the default style shows only the image.</summary>
        private void ApplyImage(ToolStripItem view)
        {
            view.Image = image ?? (icon != null ? icon.ToBitmap() : null);
            if (view is ToolStripButton && ButtonStyle == eButtonStyle.Default)
                view.DisplayStyle = view.Image != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
        }

        protected override void CopyToItem(BaseItem copy)
        {
            base.CopyToItem(copy);
            ButtonItem b = (ButtonItem)copy;
            b.Checked = Checked;
            b.Image = Image;
            b.Icon = Icon;
            b.ImageIndex = ImageIndex;
            b.ButtonStyle = ButtonStyle;
            b.OptionGroup = OptionGroup;
        }
    }

    /// <summary>A text label on a bar or menu.</summary>
    public class LabelItem : BaseItem
    {
        public LabelItem() { }
        public LabelItem(string name) : base(name) { }
        public LabelItem(string name, string text) : base(name, text) { }

        /// <summary>
        /// MakeView reads BackColor, TextAlignment, Font and the paddings only when it builds the
        /// label, so changing them on a shown label shows nothing until the host rebuilds its
        /// views; the library's label repaints with the new values.
        /// </summary>
        public Color BackColor { get; set; }
        public StringAlignment TextAlignment { get; set; }
        public Font Font { get; set; }
        public int PaddingTop { get; set; }
        public int PaddingBottom { get; set; }

        protected override ToolStripItem MakeView(bool inMenu)
        {
            ToolStripLabel label = new ToolStripLabel();
            if (!BackColor.IsEmpty) label.BackColor = BackColor;
            if (Font != null) label.Font = Font;
            label.Padding = new Padding(0, PaddingTop, 0, PaddingBottom);
            label.TextAlign = TextAlignment == StringAlignment.Center ? ContentAlignment.MiddleCenter
                : TextAlignment == StringAlignment.Far ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
            return label;
        }
    }

    /// <summary>A drop-down list item; its entries are items (shown by their Text) or other objects.</summary>
    public class ComboBoxItem : BaseItem
    {
        private readonly ComboItemsCollection items;
        private int selectedIndex = -1;

        public ComboBoxItem() { items = new ComboItemsCollection(this); }
        public ComboBoxItem(string name) : base(name) { items = new ComboItemsCollection(this); }
        public ComboBoxItem(string name, string text) : base(name, text) { items = new ComboItemsCollection(this); }

        public event EventHandler SelectedIndexChanged;

        public ComboItemsCollection Items { get { return items; } }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value < -1 || value >= items.Count) throw new ArgumentOutOfRangeException("value");
                if (selectedIndex == value) return;
                selectedIndex = value;
                ToolStripComboBox c = View as ToolStripComboBox;
                if (c != null && c.SelectedIndex != value) c.SelectedIndex = value;
                if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        public object SelectedItem { get { return selectedIndex < 0 ? null : items[selectedIndex]; } }

        protected override ToolStripItem MakeView(bool inMenu)
        {
            ToolStripComboBox c = new ToolStripComboBox();
            c.DropDownStyle = ComboBoxStyle.DropDownList;
            FillCombo(c);
            c.SelectedIndexChanged += delegate
            {
                if (c.SelectedIndex == selectedIndex) return;
                SelectedIndex = c.SelectedIndex;
                RaiseClick(eEventSource.Mouse);
            };
            return c;
        }

        internal void OnEntriesChanged()
        {
            if (selectedIndex >= items.Count) selectedIndex = items.Count - 1;
            ToolStripComboBox c = View as ToolStripComboBox;
            if (c != null) FillCombo(c);
        }

        private void FillCombo(ToolStripComboBox c)
        {
            c.Items.Clear();
            foreach (object o in items) c.Items.Add(o is BaseItem ? ((BaseItem)o).Text : o);
            if (selectedIndex < c.Items.Count) c.SelectedIndex = selectedIndex;
        }
    }

    /// <summary>The entries of a ComboBoxItem.</summary>
    public class ComboItemsCollection : CollectionBase
    {
        private readonly ComboBoxItem owner;

        internal ComboItemsCollection(ComboBoxItem owner) { this.owner = owner; }

        public object this[int index] { get { return List[index]; } }
        public int Add(object entry) { return List.Add(entry); }
        public void Insert(int index, object entry) { List.Insert(index, entry); }
        public void Remove(object entry) { List.Remove(entry); }
        public int IndexOf(object entry) { return List.IndexOf(entry); }
        public bool Contains(object entry) { return List.Contains(entry); }

        protected override void OnInsertComplete(int index, object value) { owner.OnEntriesChanged(); }
        protected override void OnRemoveComplete(int index, object value) { owner.OnEntriesChanged(); }
        protected override void OnClearComplete() { owner.OnEntriesChanged(); }
    }

    /// <summary>A text box on a bar.</summary>
    public class TextBoxItem : BaseItem
    {
        public TextBoxItem() { }
        public TextBoxItem(string name) : base(name) { }
        public TextBoxItem(string name, string text) : base(name, text) { }

        protected override ToolStripItem MakeView(bool inMenu)
        {
            ToolStripTextBox t = new ToolStripTextBox();
            t.TextChanged += delegate { base.Text = t.Text; };
            return t;
        }
    }

    /// <summary>An item that hosts any WinForms control on a bar.</summary>
    public class ControlContainerItem : BaseItem
    {
        private Control control;

        public ControlContainerItem() { }
        public ControlContainerItem(string name) : base(name) { }
        public ControlContainerItem(string name, string text) : base(name, text) { }

        /// <summary>The hosted control; setting it while the item is shown rebuilds the bar's view.</summary>
        public Control Control
        {
            get { return control; }
            set
            {
                control = value;
                IItemHost host = ContainerControl as IItemHost;
                if (View != null && host != null) host.ItemsChanged();
            }
        }

        protected override ToolStripItem MakeView(bool inMenu)
        {
            return control != null ? (ToolStripItem)new ToolStripControlHost(control) : new ToolStripLabel();
        }
    }

    /// <summary>One dockable window of a DockContainer bar; its Control is the window's content.</summary>
    public class DockContainerItem : BaseItem
    {
        private Control control;

        public DockContainerItem() { }
        public DockContainerItem(string name) : base(name) { }
        public DockContainerItem(string name, string text) : base(name, text) { }

        public Control Control
        {
            get { return control; }
            set
            {
                if (control != null && control.Parent != null) control.Parent.Controls.Remove(control);
                control = value;
                Bar bar = ContainerControl as Bar;
                if (bar != null) bar.ShowDockContent(this);
            }
        }
    }
}
