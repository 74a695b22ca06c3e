/*
 * Keeps a WPF window moving with a target WinForms or WPF control, can clamp it inside another
 * control's screen bounds, and lets the user drag it from anywhere inside. PinWindow stores the
 * target's screen rectangle in pinRect and hooks each trigger's move and resize events to
 * HandlePinMove. HandlePinMove shifts the window by how far the target moved and then stores the
 * new rectangle. When the window is moved by other means, OnLocationChanged re-reads pinRect, so
 * the current offset becomes the one kept. Closing unhooks the triggers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Rectangle = System.Drawing.Rectangle;

namespace ValbeVio.MainGUI.Controls
{
	/// <summary>
	/// A window thats position can be pinned (as an orthogonal offset) relative to a target control,
	/// or constrained to stay within a target control's bounds.
	/// 
	/// In addition, this window allows movement by clicking anywhere inside it.
	/// </summary>
	public class PinnableWindow : Window
	{
		public event EventHandler MouseDragged;

		/// <summary>
		/// Pin the window position to some target object, specific behaviors
		/// around pin target movement events should be specified.
		/// </summary>
		public void PinWindow(object pinnedTo, List<object> triggers)
		{
			// Nothing is pinned or hooked unless the target is a WPF control or an undisposed
			// WinForms control whose rectangle can be measured.
			if (pinnedTo != null)
			{
				bool resolved;
				this.pinRect = this.GetControlRectangle(pinnedTo, out resolved);
				if (resolved)
				{
					this.pinTarget = pinnedTo;
					if (triggers != null)
					{
						foreach (object trigger in triggers)
						{
							this.HookupPinEvents(trigger);
						}
						// The caller's list object itself is kept, and OnClosing empties it while
						// unhooking.
						this.pinTriggers = triggers;
					}
				}
			}
		}

		/// <summary>
		/// Constrain the window position to the pinned to object's bounds.
		/// </summary>
		public void ConstrainWindow(object constrainWithin)
		{
			this.constraintTarget = constrainWithin;
		}

		/// <summary>
		/// Constrains the window to bounds.
		/// </summary>
		protected void ConstrainToBounds()
		{
			if (this.constraintTarget != null)
			{
				bool found;
				Rectangle tBounds = this.GetControlRectangle(this.constraintTarget, out found);
				if (found)
				{
					// Right and bottom are clamped before left and top, so a window larger than
					// the bounds keeps its left and top edges inside. For example, with bounds X=0
					// and width 100, a window 150 wide at Left 20 goes to -50 and then back to 0.
					if (this.Left + this.Width > tBounds.X + tBounds.Width)
					{
						this.Left = tBounds.X + tBounds.Width - this.Width;
					}
					if (this.Top + this.Height > tBounds.Y + tBounds.Height)
					{
						this.Top = tBounds.Y + tBounds.Height - this.Height;
					}
					if (this.Left < tBounds.X)
					{
						this.Left = tBounds.X;
					}
					if (this.Top < tBounds.Y)
					{
						this.Top = tBounds.Y;
					}
				}
			}
		}

		/// <summary>
		/// Gets the bounding rectangle of a Control or Window.
		/// </summary>
		protected Rectangle GetControlRectangle(object control, out bool resolved)
		{
			Rectangle res = Rectangle.Empty;
			Control c = control as Control;
			System.Windows.Forms.Control wfc = control as System.Windows.Forms.Control;
			resolved = false;
			if (c != null)
			{
				// WPF controls are measured from their screen position and their rendered
				// ActualWidth and ActualHeight.
				Point p = c.PointToScreen(new Point(0, 0));
				res = new Rectangle((int)p.X, (int)p.Y, (int)c.ActualWidth, (int)c.ActualHeight);
				resolved = true;
			}
			else if (wfc != null && !wfc.IsDisposed)
			{
				// ClientSize leaves out borders and a form's title bar. A disposed control stays
				// unresolved and the result is Rectangle.Empty.
				res = new Rectangle(wfc.PointToScreen(new System.Drawing.Point(0, 0)), new System.Drawing.Size(wfc.ClientSize.Width, wfc.ClientSize.Height));
				resolved = true;
			}
			return res;
		}

		/// <summary>
		/// Hooks up the events required to handle pin target bounds changes.
		/// </summary>
		private bool HookupPinEvents(object pinnedTo)
		{
			bool res = false;
			System.Windows.Forms.Form f = pinnedTo as System.Windows.Forms.Form;
			System.Windows.Controls.Control c = pinnedTo as System.Windows.Controls.Control;
			System.Windows.Forms.Control wfc = pinnedTo as System.Windows.Forms.Control;
			// Form is tested before the general WinForms Control case because every Form is also a
			// Control.
			if (f != null)
			{
				if (f.ParentForm != null)
				{
					// Each handler is removed before it is added, so hooking the same trigger
					// twice still leaves one subscription.
					f.Activated -= new EventHandler(this.HandlePinActivated);
					f.Deactivate -= new EventHandler(this.HandlePinDeactivated);
					f.Activated += new EventHandler(this.HandlePinActivated);
					f.Deactivate += new EventHandler(this.HandlePinDeactivated);
				}
				f.LocationChanged -= new EventHandler(this.HandlePinMove);
				f.SizeChanged -= new EventHandler(this.HandlePinMove);
				f.LocationChanged += new EventHandler(this.HandlePinMove);
				f.SizeChanged += new EventHandler(this.HandlePinMove);
				res = true;
			}
			else if (c != null)
			{
				// A WPF control has no LocationChanged, so the events of the Window hosting it are
				// used. A control that is not in any window is not hooked.
				Window w = System.Windows.Window.GetWindow(c);
				if (w != null)
				{
					w.LocationChanged -= new EventHandler(this.HandlePinMove);
					w.SizeChanged -= new SizeChangedEventHandler(this.HandlePinMove);
					w.LocationChanged += new EventHandler(this.HandlePinMove);
					w.SizeChanged += new SizeChangedEventHandler(this.HandlePinMove);
					res = true;
				}
			}
			else if (wfc != null)
			{
				wfc.LocationChanged -= new EventHandler(this.HandlePinMove);
				wfc.SizeChanged -= new EventHandler(this.HandlePinMove);
				wfc.LocationChanged += new EventHandler(this.HandlePinMove);
				wfc.SizeChanged += new EventHandler(this.HandlePinMove);
				res = true;
			}
			return res;
		}

		/// <summary>
		/// Unhooks the events required to handle pin target bounds changes.
		/// </summary>
		private bool UnhookPinEvents(object pinnedTo)
		{
			bool res = false;
			System.Windows.Forms.Form f = pinnedTo as System.Windows.Forms.Form;
			System.Windows.Controls.Control c = pinnedTo as System.Windows.Controls.Control;
			System.Windows.Forms.Control wfc = pinnedTo as System.Windows.Forms.Control;
			if (f != null)
			{
				if (f.ParentForm != null)
				{
					f.Activated -= new EventHandler(this.HandlePinActivated);
					f.Deactivate -= new EventHandler(this.HandlePinDeactivated);
				}
				f.LocationChanged -= new EventHandler(this.HandlePinMove);
				f.SizeChanged -= new EventHandler(this.HandlePinMove);
				res = true;
			}
			else if (c != null)
			{
				Window w = System.Windows.Window.GetWindow(c);
				if (w != null)
				{
					w.LocationChanged -= new EventHandler(this.HandlePinMove);
					w.SizeChanged -= new SizeChangedEventHandler(this.HandlePinMove);
					res = true;
				}
			}
			else if (wfc != null && !wfc.IsDisposed)
			{
				wfc.LocationChanged -= new EventHandler(this.HandlePinMove);
				wfc.SizeChanged -= new EventHandler(this.HandlePinMove);
				res = true;
			}
			return res;
		}

		/// <summary>
		/// Refresh the pin location bounds.
		/// </summary>
		private void ResetPinLocation()
		{
			bool resolved;
			this.pinRect = this.GetControlRectangle(this.pinTarget, out resolved);
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);

			// The flag keeps a move made inside HandlePinMove from refreshing pinRect before the
			// Top delta is computed, which would make that delta zero.
			if (!this.updatingPos)
			{
				this.ResetPinLocation();
			}
		}

		protected void HandlePinActivated(object sender, EventArgs e)
		{
			// oldVisibility starts as Hidden, so an Activated before any Deactivate leaves the
			// window hidden.
			this.Visibility = this.oldVisibility;
		}
		protected void HandlePinDeactivated(object sender, EventArgs e)
		{
			this.oldVisibility = this.Visibility;
			this.Visibility = Visibility.Hidden;
		}

		protected void HandlePinMove(object sender, EventArgs e)
		{
			bool resolved;
			Rectangle newRect = this.GetControlRectangle(this.pinTarget, out resolved);
			if (resolved)
			{
				this.updatingPos = true;

				// On a resize, each axis follows the target edge the window is nearest to.
				// Example: pinRect X 100, width 200 (right 300), window Left 280, Width 50. The
				// gaps are 180 and 30, so if the target's right edge moves to 400, Left becomes
				// 380.
				if (pinRect.Size != newRect.Size)
				{
					if (Math.Abs(Left - pinRect.Left) < Math.Abs((Left + Width) - pinRect.Right))
					{
						Left += newRect.Left - this.pinRect.Left;
					}
					else
					{
						Left += newRect.Right - this.pinRect.Right;
					}

					if (Math.Abs(Top - pinRect.Top) < Math.Abs((Top + Height) - pinRect.Bottom))
					{
						Top += newRect.Top - this.pinRect.Top;
					}
					else
					{
						Top += newRect.Bottom - this.pinRect.Bottom;
					}
				}
				else
				{
					// Same size means a plain move; for example, the target's left going from 100
					// to 150 moves the window 50 right.
					Left += (newRect.Left - this.pinRect.Left);
					Top += (newRect.Top - this.pinRect.Top);
				}
				this.pinRect = newRect; /* Update pin rect to new rect */
				
				this.updatingPos = false;
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			// Walks backwards so RemoveAt never shifts an entry that has not been visited yet.
			for (int i = this.pinTriggers.Count - 1; i >= 0; i--)
			{
				this.UnhookPinEvents(this.pinTriggers[i]);
				this.pinTriggers.RemoveAt(i);
			}
			this.constraintTarget = null;
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			// Marking preview events handled keeps them from reaching content inside the window,
			// so a left press anywhere starts a drag.
			e.Handled = true;

			base.OnPreviewMouseDown(e);
			if (e.ChangedButton == MouseButton.Left)
			{
				this.dragging = true;
			}
		}

		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			e.Handled = true;

			base.OnPreviewMouseUp(e);
			if (e.ChangedButton == MouseButton.Left)
			{
				this.dragging = false;
			}
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			e.Handled = true;
			base.OnPreviewMouseMove(e);
			
			if (this.dragging && e.LeftButton == MouseButtonState.Pressed)
			{
				// DragMove moves the window while the left button stays down, and MouseDragged is
				// raised after it returns.
				this.DragMove();

				if (this.MouseDragged != null)
				{
					this.MouseDragged(this, EventArgs.Empty);
				}
			}
		}

		private bool dragging;
		private List<object> pinTriggers = new List<object>();
		private object constraintTarget;
		private Rectangle pinRect = Rectangle.Empty;
		/// <summary>
		/// The Target of the pin operation.
		/// </summary>
		private object pinTarget;

		private bool updatingPos = false;
		private Visibility oldVisibility = Visibility.Hidden;
	}
}
