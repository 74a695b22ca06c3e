/*
 * Routes keyboard shortcuts, display preferences, repaint suspension and the zoom drop-down for
 * the recognition frame. WPF key events become WinForms key data and go through OnKeyDown, which
 * ignores them while a text-entry control has focus. BeginUpdate and EndUpdate form a counted pair
 * that freezes input and painting, and selectChannel and the ScaleFactor setter wrap their changes
 * in that pair. Preferences live in a Hashtable tagged on the field list or a field; GetPref reads
 * it, and SetPref and SavePrefs write it. The zoom combo box is filled from Settings.ZoomPcts and
 * kept in step with the gallery scale, with an extra tagged entry at index 0 for a level that is
 * not a preset.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using ComboBoxItem = DevComponents.DotNetBar.ComboBoxItem;

namespace ValbeVio.MainGUI.Views.Imaging
{
	partial class RecognitionFrame
	{
		/// <summary>
		/// Cases match the whole KeyData value, so modifiers must match exactly: Ctrl+Shift+H
		/// matches no case, while Ctrl+H does. The early return keeps typed characters such as '1'
		/// or 'L' from acting as shortcuts while a text, number or combo control has focus.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if( SuppressKeyInput || isShortcutCancelling(GuiUtil.FindFocusedControl(this)))
			{
				return;
			}

			// The base call raises KeyDown to subscribers first. Handled is never checked
			// afterwards, so the frame's own shortcuts still run.
			base.OnKeyDown(e);
			switch (e.KeyData)
			{
				case Keys.Control | Keys.H:
				case Keys.Control | Keys.F4:
					vertSplitter.Expanded = false;
					chartPanelSplitter.Expanded = false;
					RightSidePanelExpanded = false;
					break;
				case Keys.Control | Keys.T:
					// Each splitter flips on its own. If one is expanded and the other collapsed,
					// they swap states rather than line up.
					vertSplitter.Expanded = ! vertSplitter.Expanded;
					chartPanelSplitter.Expanded = ! chartPanelSplitter.Expanded;
					RightSidePanelExpanded = false;
					break;
				case Keys.Control | Keys.M:
					// Turning masks off also clears MaskOverrides. Turning them on replaces any
					// existing layers with one pair: the gallery's active channel and the viewer's
					// active mask index.
					if( gallery.MaskLayersOn )
					{
						gallery.MaskOverrides = null;
						gallery.MaskLayersOn = false;
					}
					else
					{
						gallery.MaskLayers.Clear();
						gallery.MaskLayers.Add(new ChannelMaskPair(gallery.ActiveChannel, viewer.ActiveMaskIndex));
						gallery.MaskLayersOn = true;
					}
					break;
				case Keys.Control | Keys.F:
					if( Settings.AreSecretOptionsEnabled )
					{
						WindowState = FormWindowState.Maximized;
						FitImageToForm(false);
					}
					break;
				case Keys.L:
					Viewer.Model.EqEnabled = ! Viewer.Model.EqEnabled;
					break;
				case Keys.OemMinus:
				case Keys.Control | Keys.OemMinus:
					ZoomOut();
					break;
				case Keys.Oemplus:
				case Keys.Control | Keys.Oemplus:
					ZoomIn();
					break;
				case Keys.Control | Keys.Alt | Keys.E:
					if( HasCornerControl(CornerControl.AnnotationsPanel) )
					{
						VisibleCornerControl = CornerControl.AnnotationsPanel;
					}
					break;
				// The digit and tilde zoom keys are skipped while unitPerPixelTextBox has focus,
				// so typing a value there does not change the zoom.
				case Keys.Oemtilde:
					if( ! unitPerPixelTextBox.Focused )
					{
						ViewerVM.ZoomFitToWindow();
					}
					break;
				case Keys.D2:
					if( ! unitPerPixelTextBox.Focused )
					{
						ZoomActualPixels();
					}
					break;
				case Keys.D1:
					if( ! unitPerPixelTextBox.Focused )
					{
						ViewerVM.ZoomBestFit();
					}
					break;
				case Keys.Control | Keys.Alt | Keys.H:
					VisibleCornerControl = CornerControl.Charts;
					ActiveChartControl = Histogram;
					break;
				case Keys.Control | Keys.Alt | Keys.L:
					VisibleCornerControl = CornerControl.LUT;
					break;
				// R, G and B, or Ctrl+1 to Ctrl+3, select channels 0, 1 and 2. Because
				// selectChannel clamps the index, B on a two-channel FOV selects index 1.
				case Keys.R:
				case Keys.Control | Keys.D1:
					selectChannel(0);
					break;
				case Keys.G:
				case Keys.Control | Keys.D2:
					selectChannel(1);
					break;
				case Keys.B:
				case Keys.Control | Keys.D3:
					selectChannel(2);
					break;
				case Keys.Control | Keys.Alt | Keys.C:
					if( Settings.AreSecretOptionsEnabled )
					{
						Settings.AskSetCmbPrefs();
					}
					break;
				case Keys.Control | Keys.Shift | Keys.S:
					if( rdc != null && dataTabControlPanel.Visible )
					{
						rdc.ShowStatPanel = ! rdc.ShowStatPanel;
					}
					break;
				case Keys.Control | Keys.F5:
					if( CurrentViewMode == ViewMode.Manual || CurrentViewMode == ViewMode.Auto )
					{
						WindowState = FormWindowState.Maximized;
						ZoomBestFit();
					}
					break;
				case Keys.Control | Keys.Alt | Keys.Shift | Keys.End:
					if( Settings.AreSecretOptionsEnabled )
					{
						GuiUtility.ToggleAlternateRendering(viewer);
					}
					break;
				case Keys.Control | Keys.Alt | Keys.Shift | Keys.L:
					try
					{
						if( Settings.AreSecretOptionsEnabled
						 && Logger.FileLogging )
						{
							// Process.Start opens the log file through its associated application.
							// Any failure is reported with the path, shown as "null" when no path
							// is set.
							Process.Start(Logger.LogFilePath);
						}
					}
					catch( Exception ex )
					{
						string path = Logger.LogFilePath ?? "null";
						Msg.Error(String.Format("Unable to display log file '{0}'.", path), ex);
					}
					break;
				case Keys.Control | Keys.Alt | Keys.M:
					if( CurrentViewMode == ViewMode.Manual || CurrentViewMode == ViewMode.Auto )
					{
						// The tool's current state is read and inverted, so this shortcut toggles
						// mask editing on and off.
						bool prevActive = ToolBarViewModel.GetTool(UIItemID.MaskEditTool).IsActive;
						ToolBarViewModel.GetTool(UIItemID.MaskEditTool).IsActive = !prevActive;
					}
					break;
				case Keys.Control | Keys.Alt | Keys.Shift | Keys.P:
					if( Settings.IsDomainUser )
					{
						// ShowDialog is modal, and the using block disposes the editor once it
						// closes.
						using( var cfg = new Configuration.ConfigurationEditor() )
						{
							cfg.ShowDialog();
						}
					}
					break;
				case Keys.Control | Keys.Alt | Keys.Shift | Keys.X:
					if( ! Settings.AreSecretOptionsEnabled )
					{
						// This break leaves the switch, so without the option the view mode is not
						// touched.
						break;
					}
					if( CurrentViewMode == ViewMode.Manual )
					{
						CurrentViewMode = ViewMode.Auto;
					}
					else
					{
						CurrentViewMode = ViewMode.Manual;
					}
					break;
				case Keys.Control | Keys.Alt | Keys.Shift | Keys.F:
					if( CurrentViewMode == ViewMode.Manual || CurrentViewMode == ViewMode.Auto )
					{
						WindowState = FormWindowState.Maximized;
						ZoomFitToWindow();
					}
					break;
				case Keys.F7:
					if( CurrentViewMode == ViewMode.Manual || CurrentViewMode == ViewMode.Auto )
					{
						ToolBarViewModel.GetTool(UIItemID.LineAnnotationTool).IsActive = true;
					}
					break;
				case Keys.Control | Keys.F7:
					if( CurrentViewMode == ViewMode.Manual || CurrentViewMode == ViewMode.Auto )
					{
						ToolBarViewModel.GetTool(UIItemID.AngleAnnotationTool).IsActive = true;
					}
					break;
				case Keys.Shift | Keys.F7:
					if( CurrentViewMode == ViewMode.Manual || CurrentViewMode == ViewMode.Auto )
					{
						ToolBarViewModel.GetTool(UIItemID.FreehandAnnotationTool).IsActive = true;
					}
					break;
				case Keys.Control | Keys.Up:
					if( gallery.MaxDepth > 1 )
					{
						// Ctrl+Up and Ctrl+Down step guide.Z by one, clamped to 0..MaxDepth-1. For
						// example, with MaxDepth 5 and Z at 4, Up leaves Z at 4. The steps are
						// skipped when there is only one slice.
						guide.Z = Math.Min(gallery.MaxDepth - 1, guide.Z + 1);
					}
					break;
				case Keys.Control | Keys.Down:
					if( gallery.MaxDepth > 1 )
					{
						guide.Z = Math.Max(0, guide.Z - 1);
					}
					break;
				case Keys.Control | Keys.Right:
					if( gallery.MaxSpan > 1 )
					{
						// Ctrl+Right and Ctrl+Left step guide.T the same way within 0..MaxSpan-1.
						guide.T = Math.Min(gallery.MaxSpan - 1, guide.T + 1);
					}
					break;
				case Keys.Control | Keys.Left:
					if( gallery.MaxSpan > 1 )
					{
						guide.T = Math.Max(0, guide.T - 1);
					}
					break;
			}
		}

		/// <remarks>handle keypresses coming from WPF</remarks>
		public void HandleWPFKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			ProcessWPFKey(e);
		}

		private void ProcessWPFKey(System.Windows.Input.KeyEventArgs e)
		{
			// The virtual-key code from KeyInterop has the same numbering as WinForms Keys, so a
			// cast is enough. Modifiers come from the current keyboard state, not from the event.
			// A held Windows key adds Keys.LWin, and the result then matches none of the
			// shortcuts.
			Keys keyData = (Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey( e.Key );
			if (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Shift))
			{
				keyData = keyData | Keys.Shift;
			}
			if (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Control))
			{
				keyData = keyData | Keys.Control;
			}
			if (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Alt))
			{
				keyData = keyData | Keys.Alt;
			}
			if (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Windows))
			{
				keyData = keyData | Keys.LWin;
			}
			KeyEventArgs customKeyEvent = new KeyEventArgs(keyData);
			// Sending the key through OnKeyDown applies the same suppression checks and shortcut
			// table as native key presses.
			this.OnKeyDown(customKeyEvent);
		}

		private bool isShortcutCancelling( Control control)
		{
			// Returns true when a focused WinForms TextBox, NumericUpDown or ComboBox, or a WPF
			// WatermarkTextBox, holds keyboard focus.
			return ((control != null && control.Focused && (control is TextBox || control is NumericUpDown || control is ComboBox)) || 
				System.Windows.Input.Keyboard.FocusedElement is Microsoft.Windows.Controls.WatermarkTextBox);
		}

		private void selectChannel(int channelIndex)
		{
			// The change is bracketed by BeginUpdate and EndUpdate so the frame repaints once at
			// the end. The finally block releases the suspend count even if setting the channel
			// throws.
			BeginUpdate();
			try
			{
				channelIndex = MathUtil.Clamp(channelIndex, 0, Viewer.ActiveFov.Channels.Count - 1);
				Viewer.ActiveChannelIndex = channelIndex;
			}
			finally
			{
				EndUpdate();
			}
		}

		private void HandleSettingsChanged(object sender, SettingsEventArgs e)
		{
			// Returns once the frame is disposed, so a late settings event does not reach disposed
			// controls.
			if( IsDisposed )
			{
				return;
			}

			// Each change is matched by specifier, and unknown specifiers are ignored. Several
			// related changes in one event can run the same refresh more than once.
			foreach( var change in e.Settings )
			{
				if( change.Specifier == "ColorizeComponentDisplay"
				 || change.Specifier == "CombinedChannelMergeMode" )
				{
					gallery.RefreshPixels();
				}
				else if( change.Specifier == "UseClassicZoomPresets"
					  || change.Specifier == "CustomZoomPcts" )
				{
					InitZoomDropList();
				}
				else if( change.Specifier == "HideExtremeValues" )
				{
					InitCharts();
				}
			}
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == 0xf && !updatingEvents) // WM_PAINT
			{
				// While the frame is inactive, a paint message is swallowed and
				// FormsUtil.Deactivate runs instead. updatingEvents stops re-entry, so paint
				// messages raised during that call fall through to normal handling.
				if (!Active)
				{
					updatingEvents = true;
					FormsUtil.Deactivate(this);
					updatingEvents = false;
					return;
				}
			}
			else if (!Active && components.Components.Count > 0)
			{
				// This branch only runs while the frame is inactive and has components. It makes
				// the frame the active MDI child so it handles the activation.
				if (m.Msg == 0x22 || m.Msg == 0x210) // WM_CHILDACTIVATE or WM_PARENTNOTIFY
				{
					if (MainForm.Instance.ActiveMdiChild != this)
					{ // this is necessary to make sure the frame responds to the activation message
						MainForm.Instance.ActiveMdiChild = this;
					}
				}
			}

			base.WndProc(ref m);
		}

		void IFrameSynced.Sync(FrameDims dims, SeekContext context)
		{
			// The title is rebuilt only when the sync touches Z or T; other dimension changes
			// leave it alone.
			if( (dims & (FrameDims.Z | FrameDims.T)) != 0 )
			{
				UpdateTitle();
			}
		}

		void RecognitionFrame_Resize(object sender, EventArgs e)
		{
		}

		protected override void OnMove(EventArgs e)
		{
			base.OnMove(e);

			if (this.ParentForm != null)
			{
				// The parent form is refreshed after each move so it repaints around the frame's
				// new position.
				this.ParentForm.Refresh();
			}
		}

		internal void TurnOnGVMode()
		{
			// The service manager is initialized before the view model receives it, and the view
			// model is bound before the host is shown. If the host's child is not a GalleryViewer,
			// the exception is thrown after Init has already run.
			GVServiceManager.Init(this);
			GalleryViewerVm.ServiceManger = this.GVServiceManager;

			GalleryViewer.GalleryViewer galleryViewer = this.GalleryViewerHost.Child as GalleryViewer.GalleryViewer;
			if (galleryViewer == null)
			{
				throw new NullReferenceException("GalleryViewer View should have been initialized.");
			}
			galleryViewer.DataContext = this.GalleryViewerVm;
			
			// The WinForms gallery is taken out of Viewer, and its minimap is switched off, while
			// the WPF host replaces it. TurnOffGVMode reverses these steps.
			Viewer.Controls.Remove(Gallery);
			if (Gallery.MinimapOn)
			{
				Gallery.MinimapOn = false;
			}
			ToggleChartButtonsForGV(false);
			Viewer.Controls.Add(GalleryViewerHost);
			GalleryViewerHost.BringToFront();
		}

		private void ToggleChartButtonsForGV(bool state)
		{
			// The same state value is passed to each of these five chart types.
			Charts.ToggleButtonForChartType(typeof(TraceGrid), state);
			Charts.ToggleButtonForChartType(typeof(LineagePlot), state);
			Charts.ToggleButtonForChartType(typeof(Kymograph), state);
			Charts.ToggleButtonForChartType(typeof(DisplacementPlot), state);
			Charts.ToggleButtonForChartType(typeof(ScatterPlot3D), state);
		}

		internal void TurnOffGVMode()
		{
			// Here the type check happens before Cleanup, so a missing view leaves the service
			// manager untouched. Gallery is re-docked to Fill after it is re-added.
			GalleryViewer.GalleryViewer galleryViewer = this.GalleryViewerHost.Child as GalleryViewer.GalleryViewer;
			if (galleryViewer == null)
			{
				throw new NullReferenceException("GalleryViewer View should have been initialized.");
			}
			GVServiceManager.Cleanup();
			galleryViewer.DataContext = null;
			ToggleChartButtonsForGV(true);
			Viewer.Controls.Remove(GalleryViewerHost);
			Viewer.Controls.Add(Gallery);
			Gallery.Dock = DockStyle.Fill;
		}

		public virtual void UpdateTitle()
		{
			this.Text = Title;
		}

		public bool IsContainerForAny(IModel[] models)
		{
			// Returns true when any model is the frame's Model or a Field contained in FList. An
			// empty array returns false.
			bool result = false;
			foreach (IModel m in models)
			{
				if (m == Model || (m is Field && FList != null && FList.Fields.Contains(m as Field)))
				{
					result = true;
					break;
				}
			}
			return result;
		}

		public void ResizeVerticalSplitter(int change)
		{
			// The change is subtracted, so a positive value lowers SplitPosition.
			vertSplitter.SplitPosition -= change;
		}

		public void ResizeHorizontalSplitter(int change)
		{
			chartPanelSplitter.SplitPosition -= change;
		}

		public void SetActiveTool<T>(bool active) where T : class, IGalleryTool
		{
			gallery.SetActiveTool<T>(active);
		}

		[DravoNia.Modeling.Documentation.Spec(1578)]
		public void DisplayObjectsIfPresent()
		{
			if (Gallery == null || Gallery.ActiveFov == null)
			{
				return;
			}
			// Features are shown when the FOV has objects or trajectories. The selected-objects
			// toggle is cleared, and the objects toggle mirrors ShowFeatures.
			Gallery.ShowFeatures = Gallery.ActiveFov.Objects.Count > 0 || Gallery.ActiveFov.HasTrajectories;
			ToolBarViewModel.GetToggleButton(UIItemID.ToggleSelectedObjects).IsChecked = false;
			ToolBarViewModel.GetToggleButton(UIItemID.ToggleObjects).IsChecked = Gallery.ShowFeatures;
		}

		protected bool PaintSuspended
		{
			get
			{
				return suspend > 0;
			}

			set
			{
				// Setting true only acts when nothing is suspended and the window is visible, and
				// it sets the count to 1. Unlike BeginUpdate, it does not freeze input. Setting
				// false resets the count to zero at once, whatever the nesting.
				if( value && suspend == 0 && IsHandleCreated && Visible )
				{
					++suspend;
					suspendRegion = Rectangle.Union(suspendRegion, Bounds);
					FormsUtil.AllowPaint(this, false);
				}
				else if( ! value && suspend != 0 )
				{
					suspend = 0;
					FormsUtil.AllowPaint(this, true);
					FormsUtil.Refresh(this);
				}
			}
		}

		public void BeginUpdate()
		{
			// Calls nest. Only the first one freezes input and blocks painting, and suspendRegion
			// collects Bounds at each call. Example: Begin, Begin, End keeps painting off (count
			// 1); the next End repaints. When the handle is missing or the window hidden, nothing
			// is counted.
			if (IsHandleCreated && Visible)
			{
				suspendRegion = (suspendRegion.IsEmpty ? Bounds : Rectangle.Union(suspendRegion, Bounds));
				if (suspend++ == 0)
				{
					MainForm.FreezeAllInput(true);
					FormsUtil.AllowPaint(this, false);
				}
			}
		}

		public void EndUpdate()
		{
			EndUpdate(true);
		}

		public void EndUpdate(bool update)
		{
			// A call with nothing suspended returns, so an EndUpdate without a matching
			// BeginUpdate has no effect.
			if( suspend == 0 )
			{
				return;
			}

			if( --suspend == 0 )
			{
				FormsUtil.AllowPaint(this, true);
				MainForm.FreezeAllInput(false);
				if( Parent != null )
				{
					// The parent invalidates the union of the bounds recorded at Begin and the
					// current ones, in parent coordinates, so an area left by a move or resize
					// also repaints. When update is true, it repaints at once.
					Parent.Invalidate(suspendRegion.IsEmpty ? Bounds : Rectangle.Union(suspendRegion, Bounds), true);
					if( update )
					{
						Parent.Update();
					}
				}
				else if( update )
				{
					Refresh();
				}
				else
				{
					Invalidate();
				}
				suspendRegion = Rectangle.Empty;
			}
		}

		Hashtable GetPrefs()
		{
			Hashtable ht = null;
			try
			{
				if( FList != null && ActiveFov != null )
				{
					// The field list's tag is checked first, then the active FOV's tag. Lookup
					// errors are only logged.
					ht = (FList.Tags[DisplayPrefsTag]
					  ?? ActiveFov.Tags[DisplayPrefsTag]) as Hashtable;
				}
			}
			catch( Exception e )
			{
				Msg.Debug(e.Message);
			}

			if( ht == null )
			{
				ht = new Hashtable();
				if( FList != null )
				{
					// A new table is stored on the single field when the list holds one field, and
					// otherwise on the list. With no FList the table is not stored anywhere, so
					// writes to it are lost.
					if( FList.Fields.Count == 1 )
					{
						FList.Fields[0].Tags[DisplayPrefsTag] = ht;
					}
					else
					{
						FList.Tags[DisplayPrefsTag] = ht;
					}
				}
			}
			return ht;
		}

		/// <summary>
		/// Enums are stored as strings by SetPref and parsed here ignoring case; other types are
		/// cast directly. A missing key, a wrong type or a bad string leaves val unchanged and
		/// returns false.
		/// </summary>
		bool GetPref<T>(string key, ref T val)
		{
			Hashtable ht = GetPrefs();
			if (!ht.ContainsKey(key))
			{
				return false;
			}
			try
			{
				if( typeof(T).IsEnum )
				{
					val = (T)Enum.Parse(typeof(T), ht[key].ToString(), true);
				}
				else
				{
					val = (T)ht[key];
				}
				return true;
			}
			catch
			{
			}
			return false;
		}

		void SetPref(string key, object val)
		{
			// Writes are dropped unless the window is Normal, so Centering and Zoom in SavePrefs
			// are also saved only in that state.
			if( WindowState != FormWindowState.Normal )
			{
				return;
			}

			if( val != null && val.GetType().IsEnum )
			{
				val = val.ToString();
			}
			GetPrefs()[key] = val;
		}

		public void SavePrefs()
		{
			if( WindowState == FormWindowState.Normal )
			{
				SetPref("VertSplitPosition", vertSplitter.SplitPosition);
				SetPref("VisibleMainTab", VisibleMainTab);
				SetPref("CornerSplitPosition", chartPanelSplitter.SplitPosition);
				SetPref("VisibleCornerControl", VisibleCornerControl);
				SetPref("Size", ClientSize);
			}

			SetPref("Centering", Centering);
			SetPref("Zoom", gallery.ScaleFactor);
			bool annotate = false;
			AnnotateFovsFps(annotate);
			Viewer.Model.SaveMappings();
		}

		public void ClearPrefs()
		{
			GetPrefs().Clear();
		}

		public virtual float ScaleFactor
		{
			get
			{
				return gallery.ScaleFactor;
			}

			set
			{
				// The setter does nothing when auto layout is off or the scale is unchanged. It
				// restores a minimized window, zooms around the cursor when the cursor is over the
				// gallery, and only logs failures.
				if( ! enableAutoLayout )
				{
					return;
				}

				if( gallery.ScaleFactor == value )
				{
					return;
				}

				MainForm.Instance.LeftStatusPanelText = "";
				BeginUpdate();
				try
				{
					if( WindowState == FormWindowState.Minimized )
					{
						WindowState = FormWindowState.Normal;
					}
					Point p = gallery.PointToClient(Cursor.Position);
					if( gallery.ClientRectangle.Contains(p) )
					{
						gallery.ZoomTo(value, p.X, p.Y);
					}
					else
					{
						gallery.ZoomTo(value);
					}
				}
				catch( Exception e )
				{
					Msg.Debug(e);
				}
				finally
				{
					EndUpdate();
				}
			}
		}

		public static string FormatZoomText(float scale)
		{
			// The scale is rounded to one decimal of a percent and formatted with the current
			// culture. For example, 0.25 gives "25.0%".
			return string.Format("{0:0.0}", Math.Round(scale*100, 1)) + "%";
		}

		public static float ParseZoomText(string text)
		{
			// Accepts "150%" (giving 1.5), "1:4" (giving 0.25) or "2x" (giving 2). Any parse
			// failure, including null text, returns 1.
			float f = 1f;
			try
			{
				if( text.EndsWith("%") )
				{
					f = float.Parse(text.TrimEnd(new char[]{'%'}))/100f;
				}
				else if( text.StartsWith("1:") )
				{
					f = 1/float.Parse(text.Substring(2));
				}
				else
				{
					f = float.Parse(text.TrimEnd(new char[] { 'x' }));
				}
			}
			catch( Exception )
			{
			}
			return f;
		}

		private void InitZoomDropList()
		{
			// The combo box is created only once. Every call rebuilds the list, so a change to a
			// zoom setting shows the new levels.
			if( zoomDropDown == null )
			{
				zoomDropDown = new System.Windows.Forms.ComboBox();

				zoomDropDown.DropDownStyle = ComboBoxStyle.DropDownList;
			}

			// The handler is detached while items are rebuilt, so clearing and refilling does not
			// trigger a zoom.
			zoomDropDown.SelectedIndexChanged -= HandleZoomMenuClick;

			zoomDropDown.Items.Clear();
			double[] items = Settings.ZoomPcts;
			for( int i = 0; i < items.Length; ++i )
			{
				// Settings hold percentages, so they are divided by 100 before formatting. A null
				// Tag marks a preset entry.
				var item = new ComboBoxItem("ImageZoom", FormatZoomText((float)(items[i]/100)));
				item.Tag = null;
				zoomDropDown.Items.Add(item);
			}
			zoomDropDown.SelectedIndexChanged += HandleZoomMenuClick;
			// UpdateZoomDroplist reads ScaleFactor through gallery, so it only runs once gallery
			// exists.
			if (gallery != null)
			{
				UpdateZoomDroplist();
			}
		}

		public void HandleScaleFactorChanged(object sender, EventArgs e)
		{
			UpdateZoomDroplist();
		}

		private void UpdateZoomDroplist()
		{
			string zoomText = FormatZoomText(ScaleFactor);
			// Returns early when the selected text already shows the current scale.
			if( zoomDropDown.SelectedItem != null && ((ComboBoxItem)zoomDropDown.SelectedItem).Text == zoomText )
			{
				return;
			}

			int selectIndex = -1;
			for( int i = 0; i < zoomDropDown.Items.Count; ++i )
			{
				ComboBoxItem existingItem = ((ComboBoxItem)zoomDropDown.Items[i]);
				if( existingItem.Text == zoomText )
				{
					selectIndex = i;
					break;
				}
			}

			// insert new non-standard zoom level (or update if already existing)
			if( selectIndex == -1 && ScaleFactor > 0 )
			{
				ComboBoxItem currentItem = new ComboBoxItem("ImageZoom", zoomText);
				// Index 0 holds at most one tagged, non-preset entry, and a new custom level
				// replaces the old one. With presets 50% and 100%, a scale of 0.75 inserts "75.0%"
				// at index 0; a later 0.8 removes it and inserts "80.0%".
				if (((ComboBoxItem)(zoomDropDown.Items[0])).Tag != null)
				{
					zoomDropDown.Items.RemoveAt(0);
				}
				currentItem.Tag = zoomText;
				zoomDropDown.Items.Insert(0, currentItem);
			}
			else
			{
				ComboBoxItem currentItem = ((ComboBoxItem)zoomDropDown.Items[0]);
				// When the scale matches a preset, a stale custom entry at index 0 is removed, and
				// selectIndex is lowered to follow the shift.
				if( currentItem.Tag != null )
				{
					if( ! zoomText.Equals(currentItem.Tag.ToString()) )
					{
						zoomDropDown.Items.RemoveAt(0);
						--selectIndex;
					}
				}
			}

			bool prevUpdating = updating;
			// The updating flag and the detached handler keep this programmatic selection from
			// being treated as a user zoom choice.
			updating = true;
			if( zoomDropDown.Items.Count > 0 )
			{
				zoomDropDown.SelectedIndexChanged -= HandleZoomMenuClick;
				// An index of -1 or 0 selects index 0, which after an insertion is the new custom
				// entry.
				zoomDropDown.SelectedIndex = (selectIndex > 0 && selectIndex < zoomDropDown.Items.Count) ? selectIndex : 0;
				zoomDropDown.SelectedIndexChanged += HandleZoomMenuClick;
				zoomDropDown.Refresh();
			}
			updating = prevUpdating;
		}
	}
}
