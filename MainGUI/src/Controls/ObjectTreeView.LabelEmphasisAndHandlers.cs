using System;
using System.Windows.Forms;

using DravoNia.Imaging;
using DravoNia.Modeling;
using ValbeVio.Presentation.Support;

using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Model;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// Used to determine which attributes of a label are emphasized in a label.
    /// </summary>
    public enum LabelEmphasis
    {
        /// <summary>
        /// Emphasizes label attributes dependent on the state of a its slot.
        /// </summary>
        Slot,

        /// <summary>
        /// Emphasizes label attributes dependent on a the state of a its data.
        /// </summary>
        Data,

        /// <summary>
        /// Emphasizes label attributes dependent on the state of both its slot and data.
        /// </summary>
        SlotAndData
    }

    /// <summary>
    /// Delegate used for NodeRightClicked.
    /// </summary>
    /// <param name="sender">The sending ObjectTreeView.</param>
    /// <param name="clickedNode">The clicked ObjectTreeNode.</param>
    public delegate void NodeRightClickedHandler(ObjectTreeView sender, ObjectTreeNode clickedNode);

    /// <summary>
    /// Delegate used when the selection of an ObjectTreeView changes.
    /// </summary>
    /// <param name="sender">The sending ObjectTreeView.</param>
    /// <param name="selected">The newly selected models.</param>
    /// <param name="deselected">The deselected models.</param>
    public delegate void SelectionChangedHandler(ObjectTreeView sender, IModel[] selected, IModel[] deselected);
}
