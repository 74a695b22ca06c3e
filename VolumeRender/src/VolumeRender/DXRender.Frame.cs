/*
 * Sets up and tears down the native side of a DXRender that draws into a window handle its caller
 * gives. That native side is a critical section, a viewer-settings block and a field overlay
 * joined to the renderer. The overlay reads the current field and the per-channel maps through
 * callbacks, so the public methods only store the model or channel and ask the overlay to redraw.
 */
using System;
using System.Drawing;
using DravoNia.Imaging;

namespace VolumeRender
{
	public partial class DXRender
	{
		/// <summary>Renders into the given window (for example a gallery) instead of this control's own.</summary>
		public unsafe DXRender(IntPtr window, DisplayModel displayModel)
			: base((HWND__*)window.ToPointer())
		{
			isDisplayingRGB = false;
			disposed = false;

			model = displayModel;
			@field = null;
			eq = new IntensityMap[0];

			intensityChanged = false;
			// Only the memory is allocated here; InitializeFrame is what initializes it as a lock.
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
				// On any failure the base is disposed and the same exception is rethrown, so no
				// half-built frame reaches the caller.
				base.Dispose(true);
				throw;
			}
		}

		/// <summary>Creates the lock, the viewer settings and the field overlay, which joins the renderer.</summary>
		private unsafe void InitializeFrame()
		{
			Module1.InitializeCriticalSection(crit_sec);
			m_pViewerSettings = (ViewerSettings*)Module1.@new((ulong)sizeof(ViewerSettings));
			// The map callback gives null for any channel outside eq, which starts empty, so every
			// channel has no map until eq is filled.
			m_pField = Module1.CreateField(() => @field, channel => eq != null && channel >= 0 && channel < eq.Length ? eq[channel] : null);
			if (dxRenderer != null)
				Module1.AddRenderable(dxRenderer, (Renderable*)m_pField);
		}

		private unsafe void FinalizeRender()
		{
			if (m_pField != null)
			{
				// The overlay is taken out of the renderer before it is deleted, and each pointer
				// is then set to null, so a second call does nothing.
				if (dxRenderer != null)
					Module1.RemoveRenderable(dxRenderer, (Renderable*)m_pField);
				Module1.DeleteField(m_pField);
				m_pField = null;
			}
			if (m_pViewerSettings != null)
			{
				Module1.delete(m_pViewerSettings);
				m_pViewerSettings = null;
			}
			if (crit_sec != null)
			{
				Module1.DeleteCriticalSection(crit_sec);
				Module1.delete(crit_sec);
				crit_sec = null;
			}
		}

		/// <summary>Redraws the shown channel of the field through its current mapping.</summary>
		public unsafe void UpdateIntensityMapping(int channel)
		{
			if (m_pField == null)
				return;
			// m_pField is created after m_pViewerSettings, so a non-null field means the settings
			// block exists; the channel kept there is the one MaskChanged and
			// TrackModelParameterChanged redraw.
			m_pViewerSettings->channel = channel;
			Module1.SetFieldChannel(m_pField, channel);
		}

		public unsafe void MaskChanged(DisplayModel displayModel)
		{
			model = displayModel;
			if (m_pField != null)
				Module1.SetFieldChannel(m_pField, m_pViewerSettings->channel);
		}

		public unsafe void TrackModelParameterChanged(DisplayModel displayModel)
		{
			model = displayModel;
			if (m_pField != null)
				Module1.SetFieldChannel(m_pField, m_pViewerSettings->channel);
		}

		public unsafe void SetBackgroundImage(Bitmap background)
		{
			if (m_pField != null)
				Module1.SetFieldBackground(m_pField, background);
		}
	}
}
