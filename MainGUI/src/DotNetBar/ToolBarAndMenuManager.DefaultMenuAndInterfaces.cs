using System;
using DevComponents.DotNetBar;

namespace ValbeVio.MainGUI.DotNetBar
{
    /// <summary>
    /// Specifies which menu to build up. Used with IBarContainer.
    /// </summary>
    public enum DefaultMenu
    {
        /// <summary>
        /// The file menu.
        /// </summary>
        File,

        /// <summary>
        /// The edit menu.
        /// </summary>
        Edit,

        /// <summary>
        /// The view menu.
        /// </summary>
        View,

        /// <summary>
        /// The image menu.
        /// </summary>
        Image,

        /// <summary>
        /// The data menu.
        /// </summary>
        Data,

        /// <summary>
        /// The tools menu.
        /// </summary>
        Tools,

        /// <summary>
        /// The window menu.
        /// </summary>
        Window,

        /// <summary>
        /// The help menu.
        /// </summary>
        Help
    }

    /// <summary>
    /// Implemented by a presenter to interact with the view's DotNetBar bars.
    /// </summary>
    public interface IBarContainer
    {
        /// <summary>
        /// The bars object for the derived object.
        /// </summary>
        Bars Bars { get; }
    }

    /// <summary>
    /// Used to set the checked state of a menu or toolbar item/s.
    /// </summary>
    public interface IToolBarAndMenuManager
    {
        /// <summary>
        /// The base text of an item -- i.e. text not including optional auxiliary markup. Use the
        /// returned name when testing item.Text with .Equals() -- otherwise you may test against
        /// text including optional markup.
        /// </summary>
        string GetItemBaseName(BaseItem item);

        /// <summary>
        /// Set whether or not an item will appear in a checked state or not. Note for certain types
        /// of items, setting IsChecked to false may have no effect.
        /// </summary>
        /// <param name="item">The item to set the checked status for.</param>
        /// <param name="isChecked">Whether or not the button will receive a checked mark.</param>
        /// <param name="floatToTop">Whether or not to float item to top (useful for expandable and single flag items).</param>
        /// <returns>Returns the changed button.</returns>
        ButtonItem SetItemCheckedState(ButtonItem item, bool isChecked, bool floatToTop = false);

        /// <summary>
        /// Set whether or not an item will appear in a checked state or not. Note for certain types
        /// of items, setting IsChecked to false may have no effect.
        /// </summary>
        /// <param name="item">The item to set the checked status for.</param>
        /// <param name="isChecked">Whether or not the button will receive a checked mark.</param>
        /// <param name="floatToTop">Whether or not to float item to top (useful for expandable and single flag items).</param>
        /// <returns>Returns the changed button.</returns>
        ButtonItem SetItemCheckedState(string item, bool isChecked, bool floatToTop = false);

        /// <summary>
        /// Handles checked state change events for toggle items independent of the parent window.
        /// </summary>
        event EventHandler ToggleItemCheckChanged;

        /// <summary>
        /// Handles toggle item click events independent of the parent window.
        /// </summary>
        event EventHandler ToggleItemClicked;
    }
}
