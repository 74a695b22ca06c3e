using System;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Utility
{
	/// <summary>
	/// A button that switches between a checked and an unchecked state on each click.
	/// </summary>
	public class ToggleButton : System.Windows.Forms.Button
	{
		public event System.EventHandler CheckedStateChanged;

		/// <summary>
		/// The pressed look uses Popup. offBorder is never set here, so it stays at the enum
		/// default until a subclass assigns it.
		/// </summary>
		protected FlatStyle onBorder = FlatStyle.Popup;
		protected FlatStyle offBorder;
		protected bool isChecked;
		protected string checkedText = "";
		protected string uncheckedText = "";

		public string CheckedText
		{
			get
			{
				return checkedText;
			}
			set
			{
				checkedText = value;
				// Setting the text for the other state does not change the caption that is
				// currently shown.
				if(isChecked) Text = checkedText;
			}
		}

		public string UncheckedText
		{
			get
			{
				return uncheckedText;
			}
			set
			{
				uncheckedText = value;
				if(!isChecked) Text = uncheckedText;
			}
		}

		public bool Checked
		{
			set 
			{
				// Assigning the current value again does nothing and raises no event.
				if (value != isChecked) 
				{
					isChecked = value;
					if(isChecked) 
					{
						FlatStyle = onBorder;
						// An empty caption for a state leaves the current Text unchanged.
						if(checkedText != string.Empty) Text = checkedText;
					}
					else 
					{
						FlatStyle = offBorder;
						if(uncheckedText != string.Empty) Text = uncheckedText;
					}
					if (CheckedStateChanged != null) 
					{
						// The event is raised with null arguments, so handlers must not rely on
						// EventArgs.
						CheckedStateChanged(this, null);
					}
				}
					
			}
			get 
			{
				return isChecked;
			}
		}


		public ToggleButton()
			: base()
		{
		}

		// Override the Click event that the ToggleButton does the 
		// thing we want it to do, when checked state gets changed
		// by Click
		protected override void OnClick(EventArgs e)
		{
			// Click handlers run before the state flips, so inside them Checked still holds the
			// old value.
			base.OnClick(e);
			Checked = !Checked;
		}
	}
}
