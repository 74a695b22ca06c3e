// Stand-in for DevComponents.DotNetBar: the enumerations the tree names (own values, no vendor numbering).
using System;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// This stub's eDotNetBarStyle lacks further styles of the library, such as Office2010 and
    /// Metro, so code naming those does not compile against it.
    /// </summary>
    public enum eLayoutType { Toolbar, DockContainer, TaskList }
    public enum eDockSide { None, Left, Right, Top, Bottom, Document }
    public enum eOrientation { Horizontal, Vertical }
    public enum ePopupType { Menu, ToolBar, Container, ContainerControl }
    public enum ePopupSide { Default, Left, Right, Top, Bottom }
    public enum eEventSource { Code, Mouse, Keyboard }
    public enum eTabStripAlignment { Top, Bottom, Left, Right }
    public enum eTabLayoutType { FitContainer, FixedWithNavigationBox, FixedWithNavigationBoxSplit, MultilineWithNavigationBox, MultilineNoNavigationBox }
    public enum eTabStripStyle { Flat, Office2003, OneNote, VS2005, VS2005Document, VS2005Dock, VisualStudio2005Dock, SimulatedTheme, Office2007Dock, Office2007Document, VS2010, VS2010TabForm, Metro }
    public enum eGrabHandleStyle { None, Single, Double }
    public enum eDotNetBarStyle { OfficeXP, Office2000, Office2003, VS2005, Office2007, StyleManagerControlled }
    public enum eBackgroundImagePosition { Stretch, Center, Tile, TopLeft }
    public enum eButtonStyle { Default, TextOnlyAlways, ImageAndText }
    public enum eBorderType { None, SingleLine, Etched, RoundCorner }
    public enum eCornerType { Inherit, Square, Rounded }
    public enum eImagePosition { Left, Right, Top, Bottom }
    public enum eItemAlignment { Near, Center, Far }
    public enum eButtonColor { Default, OrangeWithBackground }

    [Flags]
    public enum eBorderSide { None = 0, Left = 1, Right = 2, Top = 4, Bottom = 8, All = 15 }

    public enum eColorSchemePart
    {
        None, BarBackground, BarBackground2, BarDockedBorder, ButtonPressedBackground, DotNetBarBackground2,
        ItemBackground, ItemBorder, ItemHotBackground, ItemHotBackground2, ItemHotBorder, ItemHotText,
        ItemPressedBackground, ItemPressedBackground2, ItemPressedBorder, ItemPressedText, ItemText,
        PanelBackground, PanelBackground2, PanelBorder, PanelText,
        TabItemSelectedBackground, TabItemSelectedBackground2, TabItemSelectedBorder
    }

    /// <summary>Keyboard shortcuts, valued as the WinForms key combination they stand for.</summary>
    public enum eShortcut
    {
        /// <summary>
        /// Only ten shortcuts exist in this stub, while the library's eShortcut names many more
        /// keys and combinations, such as the other Ctrl letters and function keys.
        /// </summary>
        None = 0,
        F1 = Keys.F1,
        Del = Keys.Delete,
        Ins = Keys.Insert,
        CtrlA = Keys.Control | Keys.A,
        CtrlC = Keys.Control | Keys.C,
        CtrlV = Keys.Control | Keys.V,
        CtrlX = Keys.Control | Keys.X,
        CtrlY = Keys.Control | Keys.Y,
        CtrlZ = Keys.Control | Keys.Z
    }
}
