using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using DravoNia.Utility;
using DravoNia.Utility.Extensions;

namespace ValbeVio.MainGUI.Configuration
{
	/// <summary>
	/// A basic panel for configuration settings used in the
	/// OptionsForm dialog. This basic panel leverages the ControlHelper
	/// class to permit simple binding of controls directly
	/// to ConfigurationManager.
	/// </summary>
	public class SettingsPanel : UserControl, IConfigurationPanel
	{
		/// <summary>
		/// Message logger.
		/// </summary>
        protected static LogMessenger Msg = new LogMessenger("SettingsPanel");

		/// <summary>
		/// Get the category path of which the settings panel represents.
		/// </summary>
		/// <returns></returns>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string CategoryPath
        {
            // The base panel reports no category. Subclasses supply one.
            get { return null; }
        }

        //--------------------------------------------------------------
        // When should change events be tracked and when should they
        // not be tracked
        protected bool trackChanges = false;

        public bool TrackChanges
        {
            /// <summary>
            /// Get whether control changes should be tracked.
            /// </summary>
            get { return trackChanges; }

            /// <summary>
            /// Set whether control changes should be tracked.
            /// </summary>
            set { trackChanges = value; }
        }


		/// <summary>
		/// Tracked set of changes to be applied.
		/// </summary>
		protected List<ConfigKey> changes = new List<ConfigKey>();

		/// <summary>
		/// Mapping of controls for binding.
		/// </summary>
		protected Dictionary<ConfigKey, Control> controls = new Dictionary<ConfigKey, Control>();

		/// <summary>
		/// Binds the specified control to the configuration
		/// registry. Unless RefreshSettings is called subsequently, the
		/// value of the control will be ignored.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="c"></param>
		protected void Link(ConfigKey key, Control c)
		{
			// The Tag holds the key so ControlChanged can find it from the control alone. Linking
			// the same key again replaces the earlier control.
			c.Tag = key;
			controls[key] = c;
		}

		/// <summary>
		/// Refreshes the displayed settings with the current settings.
		/// </summary>
		public virtual void RefreshSettings()
		{
			// Tracking is off while controls are filled in. The change events that setting values
			// raises are then not recorded as user edits.
			trackChanges = false;
			foreach (ConfigKey key in controls.Keys)
			{
				object o = ConfigurationManager.Instance.Lookup(key);
				// Keys with no stored value leave their control as it is.
				if (o == null) continue;

				Control c = controls[key];
				if (c is CheckBox && o is bool)
						((CheckBox)c).Checked = (bool)o;

                else if (c is NumericUpDown)
                {
                    NumericUpDown n = (NumericUpDown)c;
                    // The stored value is clamped into the control's range, because setting Value
                    // outside Minimum..Maximum throws. For example, 150 with a maximum of 100
                    // shows 100.
                    n.Value = Math.Min(Math.Max(Convert.ToDecimal(o), n.Minimum), n.Maximum);
                }


				// Assumption- text boxes will generally contain integers, so it may be a good idea to attach a type to this... to be modified
				else if (c is TextBox && o is IConvertible)
					c.Text = o.ToString();

				else if (c is ListView && o is string)
				{
					ListView l = c as ListView;
					l.Clear();

					// only supports particular/selected properties
					string[,] props = StringUtil.ParseProps((string)o);
					// Row 0 of the parsed table holds the item names and row 1 holds the checked
					// flags. Each flag must parse as a bool.
					for (int i = 0; i < props.GetLength(1); i++)
					{
						ListViewItem item = new ListViewItem(props[0, i]);
						item.Tag = props[0, i];
						item.Checked = bool.Parse(props[1, i]);

						l.Items.Add(item);
					}
				}

				else if (c is ListView && o is string[])
				{
					ListView l = c as ListView;
					l.Clear();
					string[] list = o as string[];
					for (int i = 0; i < list.Length; i++)
					{
						ListViewItem item = new ListViewItem(list[i]);
						item.Tag = list[i];
						l.Items.Add(item);
					}
				}

				// Recursively handles panels and groupboxes
				else if (c is Panel || c is GroupBox)
				{
					// Single-child wrappers without a Tag are descended through, down to the
					// container that holds the tagged controls.
					while (c.Controls.Count == 1 && c.Controls[0].Tag == null)
						c = c.Controls[0];

					foreach (Control subc in c.Controls)
					{
						// if TAG is an object is should match the property type
						if (subc.Tag != null)
						{
							Type t = subc.Tag.GetType();

							if (subc is TrackBar)
							{
								if (t == o.GetType())
								{
									TrackBar tb = (TrackBar)subc;

									if (t.IsEnum)
										// Catch any state mismatches => index, const ptr, etc.
										tb.Value = Math.Min(Math.Max(Array.IndexOf(Enum.GetValues(t), o), tb.Minimum), tb.Maximum);
									else if (subc.Tag is IConvertible)
                                        // Catch any state mismatches => index, const ptr, etc.
                                        tb.Value = Math.Min(Math.Max(Convert.ToInt32(o), tb.Minimum), tb.Maximum);
								}
							}
							else if (subc is RadioButton)
							{
								RadioButton rb = (RadioButton)subc;
                                // A radio button matches when its Tag or its caption equals the
                                // stored value's text, ignoring case.
                                if (subc.Tag.ToString().Equals(o.ToString(), StringComparison.CurrentCultureIgnoreCase) ||
                                    subc.Text.Equals(o.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    rb.Checked = true;
                                }
                                else if (t.IsEnum && t == o.GetType())
                                {
                                    int val = (int)subc.Tag;
                                    if ((int)o == val)
                                        rb.Checked = true;
                                    else if (t.IsDefined(typeof(FlagsAttribute), false) && val != 0 && ((int)o & val) == val)
                                        rb.Checked = true;
                                }
							}
							else if (subc is CheckBox && !(subc.Tag is ConfigKey) && 
								!(o is bool) && t == o.GetType())
							{
								CheckBox cb = (CheckBox)subc;
								if (t.IsEnum)
								{
									if (t.IsDefined(typeof(FlagsAttribute), false))
									{
										int val = (int)subc.Tag;
										cb.Checked = (((int)o & val) == val);
									}
									else
										cb.Checked = !((int)o == 0);
								}
								else if (subc.Tag is IConvertible)
									cb.Checked = !((int)Convert.ChangeType(o, typeof(int)) == 0);
							}
						}
					}
				}

				else if (c is TrackBar && o is IConvertible)
				{
					TrackBar tb = (TrackBar)c;
                    tb.Value = Math.Min(Math.Max(Convert.ToInt32(o), tb.Minimum), tb.Maximum);
				}

                else if (c is ComboBox)
                {
                    ComboBox cb = (ComboBox)c;
                    // If the value is not among the items, the selection is cleared.
                    cb.SelectedItem = o;
                }
            }
            // Changes raised during the refresh are discarded, so only edits made after it are
            // applied.
            changes.Clear();
			trackChanges = true;
		}

		/// <summary>
		/// Applies the displayed settings to ConfigurationManager
		/// for the category implicitly associated with this panel. No changes
		/// will be written to ConfigurationManager if no settings have changed.
		/// Changes to controls using <see cref="ControlChanged"/> will
        /// force settings to be applied regardless of whether they have really
        /// indeed changed via the UI.
		/// </summary>
		public virtual void ApplySettings()
		{
			// All keys are written between BeginUpdate and EndUpdate, so they apply as one batch.
			ConfigurationManager.Instance.BeginUpdate();
			try
			{
			foreach (ConfigKey key in changes)
			{
				Control c = controls[key];
				object val = null;

				if (c is CheckBox)
					val = ((CheckBox)c).Checked;
                
				else if (c is NumericUpDown)
                {
                    // Zero decimal places stores an int. Otherwise the value is stored as a float.
                    if (((NumericUpDown)c).DecimalPlaces == 0)
                        val = Convert.ToInt32(((NumericUpDown)c).Value);
                    else
                        val = Convert.ToSingle(((NumericUpDown)c).Value);
                }

				else if (c is TextBox)
				{
					val = ((TextBox)c).Text;

					// allow for some formatting checks
					object orig = ConfigurationManager.Instance.Lookup(key);
					if (orig != null && !(orig is string))
						TypeUtil.Parse(orig.GetType(), (string)val);
				}

				else if (c is ListView)
				{
					ListView l = c as ListView;
					string[] list = new string[l.Items.Count];
					BitArray ba = new BitArray(l.Items.Count);
					for (int i = 0; i < list.Length; i++)
					{
						// The Tag, not the displayed text, is stored for each item, so every item
						// needs a Tag.
						list[i] = l.Items[i].Tag.ToString();
						ba[i] = l.Items[i].Checked;
					}

					if (l.CheckBoxes)
						val = StringUtil.FormatProps(list, ba);
					else
						val = list;
				}

				// Recursion to handle panels and groupboxes
				else if (c is Panel || c is GroupBox)
				{
					while (c.Controls.Count == 1 && c.Controls[0].Tag == null)
						c = c.Controls[0];

					foreach (Control subc in c.Controls)
					{
						// if TAG is an object is should match the property type
						if (subc.Tag != null)
						{
							Type t = subc.Tag.GetType();
							if (subc is TrackBar)
							{
								if (t.IsEnum)
									// Catch any state mismatches => index, const ptr, etc.
									val = Enum.GetValues(t).GetValue(((TrackBar)subc).Value);
								else if (subc.Tag is IConvertible)
									val = Convert.ChangeType(((TrackBar)subc).Value, t);
							}

							if (subc is RadioButton && ((RadioButton)subc).Checked)
							{
                                // For a flags enum, the checked button's bits are merged into a
                                // value built earlier in the loop. Otherwise the button's Tag
                                // replaces it.
                                if (val != null && t.IsEnum && t == val.GetType())
                                {
                                    int i = (int)subc.Tag;
                                    if (t.IsDefined(typeof(FlagsAttribute), false))
                                        i = (int)val | i;
                                    val = Enum.ToObject(t, i);
                                }
                                else
                                    val = subc.Tag;
							}

							if (subc is CheckBox)
							{
								bool b = ((CheckBox)subc).Checked;

								if (t.IsEnum)
								{
									// Check for friggin' bitfields
									if (t.IsDefined(typeof(FlagsAttribute), false))
									{
										// Flag check boxes OR their bits into the accumulated
										// value, starting from zero. Unchecked boxes add nothing.
										// For example, checked boxes for 1 and 4 give 5.
										if (val == null)
											val = Enum.ToObject(t, 0);
										int m = ((int)val) | ((int)subc.Tag);
										val = b ? Enum.ToObject(t, m) : val;
									}
									else
										val = b ? subc.Tag : Enum.ToObject(t, 0);
								}
								else if (subc.Tag is IConvertible)
									val = (b) ? subc.Tag :
										Convert.ChangeType(0, t);
							}
						}
					}
				}

				else if (c is TrackBar)
					val = ((TrackBar)c).Value;

                else if (c is ComboBox)
                    val = ((ComboBox)c).SelectedItem;

                // A null value, such as an unselected combo box or a container with no tagged
                // children, is not written.
                if (val != null)
                {
                    ConfigurationManager.Instance.Apply (key, val);
                }
			}
			}
			finally
			{
				ConfigurationManager.Instance.EndUpdate();
			}
			// The change list is cleared, so a second Apply without further edits writes nothing.
			changes.Clear();
		}

		/// <summary>
		/// Indicate a control has changed.
		/// </summary>
		/// <param name="c"/>
		protected void ControlChanged(Control c)
		{
			// Track changes? We still register changes while refreshing, but
			// we will not track them.
			if (trackChanges && c.Tag is ConfigKey)
			{
                ConfigKey key = (ConfigKey)c.Tag;
                
                // Each key is recorded once however many times its control changes.
                if (!changes.Contains (key))
					changes.Add((ConfigKey)c.Tag);
			}
		}
	}
}
