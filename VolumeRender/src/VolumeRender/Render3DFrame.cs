/*
 * Wraps a native renderer in a PictureBox so it can sit in a Windows Forms layout. Init allocates
 * native memory for the renderer, attaches it to a window handle, stores the pointer in dxRenderer
 * and resets the camera. The lifecycle, viewport and renderable methods forward to Module1 calls
 * on that pointer. Window messages are handed to the renderer before base handling. Mouse button
 * flags track drags, and left or right drags and wheel turns raise OnCameraChanged. Disposal
 * pauses and deletes the renderer, then clears the pointer.
 */
using System;
using System.Windows.Forms;
using DravoNia.Imaging;

namespace VolumeRender
{
	public partial class Render3DFrame : PictureBox, IFrameSynced
	{
		public event CamChangedEventHandler OnCameraChanged;

		protected void RaiseOnCameraChanged()
		{
			// Copying the delegate to a local means a handler removed on another thread between
			// the check and the call can't leave a null to invoke.
			CamChangedEventHandler handler = OnCameraChanged;
			if (handler != null) handler();
		}

		/// <summary>
		/// Builds the renderer on a caller-supplied window handle instead of this control's own.
		/// </summary>
		public unsafe Render3DFrame(HWND__* hwnd)
		{
			disposed = false;
			try
			{
				Init(hwnd);
			}
			catch
			{
				// On failure in Init the base control is disposed before the exception is
				// rethrown.
				base.Dispose(true);
				throw;
			}
		}

		public Render3DFrame()
		{
			disposed = false;
			try
			{
				Init();
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		private void DestroyFrame()
		{
			FinalizeFrame();
		}

		private unsafe void FinalizeFrame()
		{
			// Rendering is paused before the native renderer is deleted, and the pointer is then
			// nulled so WndProc and the null-checking methods skip it from then on.
			StopRendering();
			DXRenderer* renderer = dxRenderer;
			if (renderer != null)
			{
				Module1.StartRenderer(renderer);
				Module1.delete((void*)renderer);
			}
			dxRenderer = null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					DestroyFrame();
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
					FinalizeFrame();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}

		public virtual void ResetCamera()
		{
			ResetCamera(Axis.Down);
		}

		public virtual unsafe void ResizeView(int width, int height)
		{
			// Setting Width and then Height can each raise OnResize, which sets the viewport too,
			// so the viewport may pass through an intermediate size before this call sets the
			// final one.
			this.Width = width;
			this.Height = height;
			Module1.SetRendererViewport(dxRenderer, width, height, 0);
		}

		public void ResetTranslation()
		{
		}

		public unsafe void StartRendering()
		{
			Module1.SetRendererViewport(dxRenderer, this.Width, this.Height, 0);
			Module1.StopRenderer(dxRenderer);
		}
		public unsafe void StopRendering()
		{
			DXRenderer* renderer = dxRenderer;
			if (renderer != null) Module1.PauseRenderer(renderer);
		}
		public unsafe void PauseRendering()
		{
			DXRenderer* renderer = dxRenderer;
			if (renderer != null) Module1.EndRenderFrame(renderer);
		}
		public unsafe void UnpauseRendering()
		{
			DXRenderer* renderer = dxRenderer;
			if (renderer != null) Module1.BeginRenderFrame(renderer);
		}
		public unsafe bool IsRendering()
		{
			return Module1.IsRendererReady(dxRenderer);
		}

		public unsafe bool AAEnabled
		{
			get { return Module1.IsRendererRunning(dxRenderer); }
			set { Module1.SetRendererEnabled(dxRenderer, value); }
		}

		public double GetZoom()
		{
			return 0;
		}
		public double GetCamLat()
		{
			return 0;
		}
		public double GetCamLon()
		{
			return 0;
		}

		/// <summary>
		/// Add (insert) a renderable object into the renderer
		/// </summary>
		/// <param name="object"></param>
		public unsafe void AddRenderable(Renderable* @object)
		{
			Module1.AddRenderable(dxRenderer, @object);
		}

		public unsafe void RemoveRenderable(Renderable* @object)
		{
			Module1.RemoveRenderable(dxRenderer, @object);
		}

		protected override unsafe void WndProc(ref Message m)
		{
			if (dxRenderer != null)
			{
				IntPtr ret = (IntPtr)Module1.ProcessRendererMessage(dxRenderer,
					(HWND__*)m.HWnd.ToPointer(), (uint)m.Msg, (ulong)m.WParam.ToInt64(), m.LParam.ToInt64());
				m.Result = ret;
			}
			base.WndProc(ref m);
		}

		public bool OriginVisible
		{
			get { return false; }
			set { }
		}

		// Guide
		protected IFrameCursor guide;

		public virtual IFrameCursor Guide
		{
			get { return guide; }
			set
			{
				// The reference is replaced only when it differs; no notification follows.
				if (guide != value)
				{
					guide = value;
				}
			}
		}

		public virtual void Sync(FrameDims dims, SeekContext context)
		{
		}

		private static readonly uint[] STATE_COLORS =
		{
			0xffffffff,
			0xffff0000,
			0xff00ff00,
			0xff0000ff
		};
		private static readonly uint SELECTED_POINT_COLOR = 0xffff00ff;
		private static readonly uint NULL_ERROR_POINT_COLOR = 0xff666666;
		private static readonly uint SECONDARY_POINT_COLOR = 0xff888888;

		protected unsafe DXRenderer* GetRenderer() { return dxRenderer; }

		protected override void OnVisibleChanged(EventArgs e)
		{
			// Hiding the control pauses rendering and showing it resumes it; the base handler
			// isn't called, so VisibleChanged subscribers aren't notified.
			if (!this.Visible)
			{
				this.PauseRendering();
				return;
			}
			this.UnpauseRendering();
		}

		protected override unsafe void OnResize(EventArgs e)
		{
			// The viewport follows the control size on each resize; ScatterPlot3DPanel overrides
			// this and passes 8 as the last argument.
			Module1.SetRendererViewport(dxRenderer, this.Width, this.Height, 0);
			base.OnResize(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// A move raises OnCameraChanged only while a button is both flagged down here and
			// reported in e.Button; middle-button drags don't raise it.
			if (m_bMouseLeftDown && e.Button == MouseButtons.Left)
			{	// Left Mouse button down
				RaiseOnCameraChanged();
			}
			else if (m_bMouseRightDown && e.Button == MouseButtons.Right)
			{	// right mouse down
				RaiseOnCameraChanged();
			}
			base.OnMouseMove(e);
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			switch (e.Button)
			{
			case MouseButtons.Left:
				m_bMouseLeftDown = true;
				// A left click takes keyboard focus, which the Selectable style set in Init
				// allows.
				this.Focus();
				break;
			case MouseButtons.Right:
				m_bMouseRightDown = true;
				break;
			case MouseButtons.Middle:
				m_bMouseMiddleDown = true;
				break;
			default:
				break;
			}
			base.OnMouseDown(e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			switch (e.Button)
			{
			case MouseButtons.Left:
				m_bMouseLeftDown = false;
				break;
			case MouseButtons.Right:
				m_bMouseRightDown = false;
				break;
			case MouseButtons.Middle:
				m_bMouseMiddleDown = false;
				break;
			default:
				break;
			}
			base.OnMouseUp(e);
		}
		protected override void OnMouseEnter(EventArgs e)
		{ }
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			// The wheel reports a camera change after base handling, whatever button state is set.
			RaiseOnCameraChanged();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
		}
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
		}

		private unsafe void Init()
		{
			// Reading Handle creates the window if it doesn't exist yet, so the renderer attaches
			// to a live handle.
			IntPtr handle = this.Handle;
			Init((HWND__*)handle.ToPointer());
		}

		private unsafe void Init(HWND__* hWnd)
		{
			this.SetStyle(ControlStyles.Selectable, true);
			// If attaching throws, constructed stays false and the finally frees the memory; a
			// null allocation yields a null renderer without attaching.
			DXRenderer* memory = (DXRenderer*)Module1.@new(928ul);
			bool constructed = false;
			DXRenderer* renderer;
			try
			{
				renderer = memory != null ? Module1.AttachRendererWindow(memory, hWnd) : null;
				constructed = true;
			}
			finally
			{
				if (!constructed) Module1.delete((void*)memory);
			}
			dxRenderer = renderer;
			ResetCamera();
		}

		/// <summary>
		/// Shared with subclasses through GetRenderer; null after FinalizeFrame, which the null
		/// checks in the other methods depend on.
		/// </summary>
		protected unsafe DXRenderer* dxRenderer;
		private bool m_bOriginVisible;
		private bool m_bEnableRender;

		private bool m_bMouseLeftDown;
		private bool m_bMouseMiddleDown;
		private bool m_bMouseRightDown;
		private bool disposed;
	}
}
