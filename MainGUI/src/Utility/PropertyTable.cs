/*
 * Keeps property-grid values in a hashtable keyed by property name; the grid's get and set
 * callbacks and the string indexer share that table.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Arrange properties in PropertyGrid display.
    /// </summary>
    public class PropertyTable : PropertyBag
    {
        private Hashtable propValues;

        public PropertyTable()
        {
            propValues = new Hashtable();
        }
        public object this[string key]
        {
            get
            {
                // A missing key or a stored null falls back to the DefaultValue of the spec with
                // that name, or to null if there is none.
                object val = propValues[key];
                if (val == null)
                {
                    int i = this.Properties.IndexOf(key);
                    if (i != -1)
                    {
                        return this.Properties[i].DefaultValue;
                    }
                }
                return val;
            }
            set
            {
                propValues[key] = value;
            }
        }
        protected override void OnGetValue(PropertySpecEventArgs e)
        {
            // Unlike the indexer, this reads the raw entry, so an unset property reaches the grid
            // as null.
            e.Value = propValues[e.Property.Name];
            base.OnGetValue(e);
        }
        protected override void OnSetValue(PropertySpecEventArgs e)
        {
            // A null from the grid is stored as the property's default.
            propValues[e.Property.Name] = (e.Value == null) ? e.Property.DefaultValue : e.Value;
            base.OnSetValue(e);
        }
    }
}
