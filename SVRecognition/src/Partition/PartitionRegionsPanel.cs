/*
 * Keeps three checkable tool buttons acting as one choice and reports which tool is chosen. A
 * click on the strip clears the other buttons before a new one becomes checked. Each button's
 * CheckedChanged raises ToolButtonSelected only when that button turns on. SelectedTool reads or
 * sets the choice through the buttons' checked state.
 */
using System;
using System.Windows.Forms;
using DravoNia.Imaging;

namespace ValbeVio.SVRecognition.Partition
{
    public partial class PartitionRegionsPanel : UserControl
    {
        /// <summary>
        /// Raised with this panel as sender and null event args whenever any of the three buttons
        /// becomes checked; a button turning off never raises it.
        /// </summary>
        public event EventHandler ToolButtonSelected;

        public PartitionRegionsPanel()
        {
            InitializeComponent();

            // These handlers can only be attached after InitializeComponent has created the strip
            // and buttons. The click handler keeps the choice exclusive, and the CheckedChanged
            // handlers turn a new choice into ToolButtonSelected.
            tsRegionButtons.ItemClicked += toolStripClick;
            pointerButton.CheckedChanged += toolButton_CheckedChanged;
            cutRegionButton.CheckedChanged += toolButton_CheckedChanged;
            keepRegionButton.CheckedChanged += toolButton_CheckedChanged;
        }

        void toolButton_CheckedChanged(object sender, EventArgs e)
        {
            ToolStripButton tsr = sender as ToolStripButton;
            if (tsr != null && tsr.Checked)
            {
                if (ToolButtonSelected != null)
                    ToolButtonSelected(this, null);
            }
        }

        void toolStripClick(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripButton tsr = e.ClickedItem as ToolStripButton;
            // Only check-on-click buttons take part in the exclusive choice, and all three
            // designer buttons are set that way.
            if (tsr.CheckOnClick)
            {
                // Clicking an unchecked button makes it the new choice, so every other
                // check-on-click button on the strip is cleared; clicking the button that is
                // already checked clears that button instead.
                if (!tsr.Checked)
                {
                    foreach (ToolStripItem item in tsRegionButtons.Items)
                    {
                        ToolStripButton tsiButton = item as ToolStripButton;
                        if (tsiButton != null && tsiButton.CheckOnClick && tsiButton != e.ClickedItem)
                        {
                            tsiButton.Checked = false;
                        }
                    }
                }
                else
                {
                    tsr.Checked = false;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the Tool that is currently selected.
        /// </summary>
        public ToolType SelectedTool
        {
            get
            {
                // The buttons are tested in a fixed order: if more than one were checked, Pointer
                // wins over CutRegion and CutRegion wins over KeepRegion. With none checked, the
                // result falls back to Pointer.
                if (pointerButton.Checked)
                    return ToolType.Pointer;
                else if (cutRegionButton.Checked)
                    return ToolType.CutRegion;
                else if (keepRegionButton.Checked)
                    return ToolType.KeepRegion;
                return ToolType.Pointer;
            }
            // Setting a button checked first unchecks the other buttons, so the tools stay
            // mutually exclusive.
            set
            {
                // The others are cleared before the chosen button is set, so only that last
                // assignment can raise ToolButtonSelected, and only if the button was not already
                // checked. Any value other than the three named tools behaves like Pointer.
                switch (value)
                {
                    case ToolType.Pointer:
                        cutRegionButton.Checked = false;
                        keepRegionButton.Checked = false;
                        pointerButton.Checked = true;
                        break;
                    case ToolType.CutRegion:
                        pointerButton.Checked = false;
                        keepRegionButton.Checked = false;
                        cutRegionButton.Checked = true;
                        break;
                    case ToolType.KeepRegion:
                        pointerButton.Checked = false;
                        cutRegionButton.Checked = false;
                        keepRegionButton.Checked = true;
                        break;
                    default:
                        cutRegionButton.Checked = false;
                        keepRegionButton.Checked = false;
                        pointerButton.Checked = true;
                        break;
                }
            }
        }
    }
}
