/*
 * Provides a volume render control on top of Render3DFrame that holds an image field, an optional
 * display model and one intensity map per channel, with a native critical section guarding changes
 * to the field. Each constructor sets its state and allocates the critical section before calling
 * InitializeFrame, and the display-model constructor also pushes the model through
 * UpdateDisplayModel. SetMapping stores a map per channel and redraws only for the channel named
 * in the native viewer settings. Disposal tears down the render and then the base frame.
 */
using System;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace VolumeRender
{
	public partial class DXRender : Render3DFrame
	{
		private static readonly int MAX_LUT_SIZE = 256;
		private static readonly int PIXEL_SIZE = 4;
		private static readonly float Z_SCALE = 1.0F;

		/// <summary>
		/// Native lock allocated in each constructor; EnterCritSection and ExitCritSection are
		/// meant to be called as a pair around guarded work, as the Field setter does.
		/// </summary>
		private unsafe _RTL_CRITICAL_SECTION* crit_sec;

		public unsafe void EnterCritSection()
		{
			Module1.EnterCriticalSection(this.crit_sec);
		}
		public unsafe void ExitCritSection()
		{
			Module1.LeaveCriticalSection(this.crit_sec);
		}

		public unsafe DXRender()
		{
			isDisplayingRGB = false;
			disposed = false;

			model = null;
			@field = null;

			// Starts with no maps; SetMapping grows the array on demand.
			eq = new IntensityMap[0];
			intensityChanged = false;
			crit_sec = (_RTL_CRITICAL_SECTION*)Module1.@new(40ul);
			m_pField = null;
			m_pViewerSettings = null;

			try
			{
				InitializeFrame();
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		public unsafe DXRender(DisplayModel displayModel)
		{
			isDisplayingRGB = false;
			disposed = false;

			model = displayModel;
			@field = null;
			eq = new IntensityMap[0];

			intensityChanged = false;
			crit_sec = (_RTL_CRITICAL_SECTION*)Module1.@new(40ul);
			m_pField = null;
			m_pViewerSettings = null;

			try
			{
				InitializeFrame();
				UpdateDisplayModel(displayModel);
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		public unsafe DXRender(Field image)
		{
			isDisplayingRGB = false;
			disposed = false;

			model = null;
			@field = image;
			// One slot per image channel, each null until SetMapping fills it.
			eq = new IntensityMap[image.Channels.Count];

			intensityChanged = false;
			crit_sec = (_RTL_CRITICAL_SECTION*)Module1.@new(40ul);
			m_pField = null;
			m_pViewerSettings = null;

			try
			{
				InitializeFrame();
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		private void DestroyRender()
		{
			FinalizeRender();
		}

		public override void ResetCamera(Axis down)
		{
			base.ResetCamera(down);
		}
		public override void ResetCamera()
		{
			ResetCamera(Axis.Down);
		}

		public Field Field
		{
			get { return @field; }
			set
			{
				// The field swap happens under the lock so other code taking the same lock sees
				// either the old field or the new one.
				EnterCritSection();
				if (@field != value)
				{
					@field = value;
				}
				ExitCritSection();
			}
		}

		/// <summary> Clear the visible image overlay. </summary>
		public unsafe void ClearOverlay()
		{
			ROField* currentField = m_pField;
			if (currentField != null)
			{
				Module1.ClearField(currentField);
			}
		}

		/// Store the center point. 
		public System.Drawing.Point CenterPoint
		{
			get { return centerPoint; }
		}

		public DisplayModel Model
		{
			get { return model; }
			set
			{
				model = value;
			}
		}

		/// <summary> Set the current intensity mapping for a given channel. Setting a null value sets the default mapping. </summary>
		/// 
		/// <param name="channel"> The channel on which to set the mapping. </param>
		/// <param name="intensityMap"> The mapping to set. </param>
		/// 
		public unsafe void SetMapping(int channel, IntensityMap intensityMap)
		{
			// Negative channels, and calls made while no field is loaded, are ignored without
			// error.
			if (channel >= 0
				&& @field != null)
			{
				// Example: with eq of length 2 and channel 4, the array is resized to length 5 so
				// that index 4 exists before the store.
				if (eq == null || channel >= eq.Length)
				{ eq = ArrayUtil.Resize<IntensityMap>(eq, channel + 1); }
				eq[channel] = intensityMap;

				// The first int of the native viewer settings is compared with the channel; only a
				// match triggers UpdateIntensityMapping, so maps for other channels are stored
				// without redrawing.
				if (channel == *((int*)m_pViewerSettings))
				{
					UpdateIntensityMapping(channel);
				}
			}
		}

		public void ClearMappings()
		{
		}

		public void UpdateDisplayModel(DisplayModel displayModel)
		{
			// A null model leaves the current mask and tracking state untouched.
			if (null != displayModel)
			{
				MaskChanged(displayModel);
				TrackModelParameterChanged(displayModel);
				ShowFeaturesChanged(displayModel);
			}
		}

		public void ShowFeaturesChanged(DisplayModel displayModel)
		{
			MaskChanged(displayModel);
			TrackModelParameterChanged(displayModel);
		}

		/// <summary> Convert a point to FOV coordinate space. </summary>
		/// 
		/// <param name="p"> The point. </param>
		/// 
		public Point3F MapToFov(ValueType p)
		{
			return Point3F.Empty;
		}

		protected override unsafe void WndProc(ref System.Windows.Forms.Message m)
		{
			// The native renderer sees each window message first and its result goes into
			// m.Result; the base handler still runs afterwards for every message.
			if (dxRenderer != null)
			{
				IntPtr ret = (IntPtr)Module1.ProcessRendererMessage(dxRenderer,
					(HWND__*)m.HWnd.ToPointer(), (uint)m.Msg, (ulong)m.WParam.ToInt64(), m.LParam.ToInt64());
				m.Result = ret;
			}
			base.WndProc(ref m);
		}

		protected override void OnResize(EventArgs e)
		{
		}

		private void UpdateRenderMode()
		{
		}

		protected override void Dispose(bool disposing)
		{
			// Managed disposal goes through DestroyRender while finalization calls FinalizeRender
			// directly; in both paths the finally disposes the base even if render teardown
			// throws.
			if (disposing)
			{
				try
				{
					DestroyRender();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					FinalizeRender();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}

		private bool isDisplayingRGB;
		private bool disposed;

		private DisplayModel model;

		private System.Drawing.Point centerPoint;		// The center point of an object

		private Field @field;

		private IntensityMap[] eq;
		private bool intensityChanged;
		private unsafe ROField* m_pField;
		private unsafe ViewerSettings* m_pViewerSettings;
	}
}
