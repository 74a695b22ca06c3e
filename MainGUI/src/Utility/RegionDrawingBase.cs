/*
 * Declares an abstract drawing element that adds a dash style, dash color, main color, selection
 * flag and a selection-change handler to DrawingBase. Derived classes supply all storage and
 * behaviour. The protected hasSelectionChanged field is available to them as backing for
 * HasSelectionChanged.
 */
using System;

namespace ValbeVio.MainGUI.Utility
{
    public abstract class RegionDrawingBase : DrawingBase
    {
        public abstract void AdvanceDashes();

        public abstract System.Drawing.Drawing2D.DashStyle DashStyle
        {
            get;
            set;
        }
        
        public abstract bool Selected
        {
            get;
            set;
        }
        
        protected System.EventHandler hasSelectionChanged;
        public abstract System.Drawing.Color DashColor
        {
            get;
            set;
        }
        public abstract System.Drawing.Color Color
        {
            get;
            set;
        }
        public abstract System.EventHandler HasSelectionChanged
        {
            get;
            set;
        }
    }
}
