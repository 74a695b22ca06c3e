/*
 * Shows a 3D scatter plot with ellipse gating regions on top of Render3DFrame. A managed list of
 * ellipses is kept in step with the native plot object, while axis labels, gating settings and
 * selection are forwarded to plotObj. Native code reports ellipse edits through
 * _UpdateSelectedEllipseFromInternal, which converts the region, replaces the selected entry and
 * raises EllipseChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DravoNia.Imaging;

namespace VolumeRender
{
	public partial class ScatterPlot3DPanel : Render3DFrame
	{
		/// <summary>
		/// A public delegate field rather than an event, so callers can assign or invoke it
		/// directly.
		/// </summary>
		public EventHandler EllipseChanged;

		private string xMeasurement;
		private string yMeasurement;
		private string zMeasurement;

		/// <summary>
		/// List positions match native gating region indices; RemoveEllipse updates both sides to
		/// keep them aligned.
		/// </summary>
		private List<Ellipse3DPlotRegion> ellipses;
		private unsafe ROScatterPlotGatingControl* plotObj;
		private unsafe GcHandleHolder* nativeHandle;

		private void DestroyPanel()
		{
			FinalizePanel();
		}

		public unsafe string XMeasurement
		{
			get { return xMeasurement; }
			// Axis indices 0, 1 and 2 label X, Y and Z.
			set { xMeasurement = value; Module1.SetScatterLabel(plotObj, 0, value); }
		}

		public unsafe string YMeasurement
		{
			get { return yMeasurement; }
			set { yMeasurement = value; Module1.SetScatterLabel(plotObj, 1, value); }
		}

		public unsafe string ZMeasurement
		{
			get { return zMeasurement; }
			set { zMeasurement = value; Module1.SetScatterLabel(plotObj, 2, value); }
		}

		public unsafe bool EllipseControlsEnabled
		{
			get { return Module1.IsGatingEnabled(plotObj); }
			set
			{
				Module1.SetGatingEnabled(plotObj, value);
			}
		}

		public unsafe int SelectedEllipseIndex
		{
			get { return Module1.GetSelectedGatingRegion(plotObj); }
			set { Module1.SelectGatingRegion(plotObj, value); }
		}

		public ReadOnlyCollection<Ellipse3DPlotRegion> GetReadOnlyEllipseList()
		{
			return ellipses.AsReadOnly();
		}

		/// <summary>
		/// An out-of-range index throws from RemoveAt before the native removal runs, so both sides
		/// stay in step.
		/// </summary>
		public unsafe void RemoveEllipse(int index) { ellipses.RemoveAt(index); Module1.RemoveGatingEllipse(plotObj, index); }

		// Notification of ellipse change from native code
		public unsafe void _UpdateSelectedEllipseFromInternal(EllipseChangedEventArgs* newTransform)
		{
			// With no selection (a negative index) the native update is dropped.
			if (this.SelectedEllipseIndex < 0) return;

			// The native argument is read as a RecoloringRegion before conversion.
			Ellipse3DPlotRegion newEllipse = InstanceToEllipse3DPlotRegion(*(RecoloringRegion*)newTransform);

			ellipses[this.SelectedEllipseIndex] = newEllipse;
			if (EllipseChanged != null)
			{
				EllipseChanged(this, new EventArgs());
			}
		}

		protected override unsafe void OnResize(EventArgs e)
		{
			// The base OnResize isn't called, so Resize subscribers aren't notified.
			Module1.SetRendererViewport(GetRenderer(), this.Width, this.Height, 8);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Panel teardown runs before the base frame disposes its renderer.
				try
				{
					DestroyPanel();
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
					FinalizePanel();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}
	}
}
