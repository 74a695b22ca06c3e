/*
 * Holds the display settings for volume rendering: bounding box, volume, surface, mask, clipping
 * plane, sampling and surface appearance. Each property setter stores its value and then calls
 * ModelChanged with this model if a handler is attached, so listeners hear about every single
 * change. SetVolumeDiagonalScaling changes two fields together and sends one notification.
 * SetVolumeModelWithoutCommittingConfig writes four fields and sends none.
 */
using System;
using System.Drawing;

namespace DravoNia.Imaging {

	/// <summary>
	/// Visualization configuration for display of volume image data.
	/// </summary>
	public class VolumeDisplayModel {
		private bool showBoundingBox = true;
		private bool showVolume = true;
		private bool showSurface = true;
		private bool showNeuron = true;
		private bool showVolumeMask;
		private bool enableClippingPlane;
		private bool scalableDownsample;
		private float scalableView = 1;
		private float sampleRate = 1;
		private float shaderSize = 2;
		private float diagonalScale = 1;
		private bool dynamicSampling = true;
		private float surfaceSampleScale = 1;
		private bool perTriDrawOrder;
		private float isoLevel = 0.5f;
		private Color surfaceColor = System.Drawing.Color.DarkCyan;
		/// <summary>
		/// Starts at 255, while isoLevel starts at 0.5. Neither setter clamps, so any float is
		/// stored as given.
		/// </summary>
		private float surfaceOpacity = 255;
		private bool inMaskEditMode;

		// Events
		public VolumeRenderModelChangeHandler ModelChanged;
		public EventHandler SurfacesRecreatedHandler;

		// misc
		public bool ShowBoundingBox {
			get => showBoundingBox;
			set { showBoundingBox = value; if (ModelChanged != null) ModelChanged(this); }
		}
		// volumetric
		public bool ShowVolume {
			get => showVolume;
			set { showVolume = value; if (ModelChanged != null) ModelChanged(this); }
		}
		public bool ShowVolumeMask {
			get => showVolumeMask;
			set { showVolumeMask = value; if (ModelChanged != null) ModelChanged(this); }
		}
		public bool EnableClippingPlane {
			get => enableClippingPlane;
			set { enableClippingPlane = value; if (ModelChanged != null) ModelChanged(this); }
		}
		public bool ShowSurface {
			get => showSurface;
			set { showSurface = value; if (ModelChanged != null) ModelChanged(this); }
		}
		public bool ShowNeuron {
			get => showNeuron;
			set { showNeuron = value; if (ModelChanged != null) ModelChanged(this); }
		}
		public bool ScalableDownsample {
			get => scalableDownsample;
			set { scalableDownsample = value; if (ModelChanged != null) ModelChanged(this); }
		}
		public float ScalableView {
			get => scalableView;
			set { scalableView = value; if (ModelChanged != null) ModelChanged(this); }
		}

		public float SampleRate {
			get => sampleRate;
			set { sampleRate = value; if (ModelChanged != null) ModelChanged(this); }
		}
		public float VolumeShaderSize {
			get => shaderSize;
			set { shaderSize = value; if (ModelChanged != null) ModelChanged(this); }
		}
		public float VolumeDiagonalScale {
			get => diagonalScale;
			set { diagonalScale = value; if (ModelChanged != null) ModelChanged(this); }
		}
		/// <summary>
		/// Writes diagonalScale and shaderSize as a pair: true gives 2 and 5, false gives 1 and 2,
		/// which match the field defaults. The fields are assigned directly, so ModelChanged fires
		/// once for both rather than once per value.
		/// </summary>
		public void SetVolumeDiagonalScaling(bool highSettings) {
			if (highSettings) { diagonalScale = 2; shaderSize = 5; }
			else { diagonalScale = 1; shaderSize = 2; }
			if (ModelChanged != null) ModelChanged(this);
		}
		public bool DynamicSampling {
			get => dynamicSampling;
			set { dynamicSampling = value; if (ModelChanged != null) ModelChanged(this); }
		}
		// surface
		public float SurfaceSampleScale {
			get => surfaceSampleScale;
			set { surfaceSampleScale = value; if (ModelChanged != null) ModelChanged(this); }
		}
		public bool PerTriDrawOrder
		{
			get => perTriDrawOrder;
			set { perTriDrawOrder = value; if (ModelChanged != null) ModelChanged(this); }
		}
		public float IsoLevel {
			get => isoLevel;
			set { isoLevel = value; if (ModelChanged != null) ModelChanged(this); }
		}
		public Color SurfaceColor {
			get => surfaceColor;
			set { surfaceColor = value; if (ModelChanged != null) ModelChanged(this); }
		}
		public float SurfaceOpacity {
			get => surfaceOpacity;
			set { surfaceOpacity = value; if (ModelChanged != null) ModelChanged(this); }
		}

		public bool InMaskEditMode {
			get => inMaskEditMode;
			set { inMaskEditMode = value; if (ModelChanged != null) ModelChanged(this); }
		}
		/// <summary>
		/// Assigns the fields directly instead of going through the setters, so ModelChanged is not
		/// raised. Listeners see these four values only when some later setter or
		/// SetVolumeDiagonalScaling sends a notification.
		/// </summary>
		public void SetVolumeModelWithoutCommittingConfig(
			bool _showVolume, bool _scalableDownsample, float _scalableView, float _surfaceOpacity
		) {
			showVolume = _showVolume;
			scalableDownsample = _scalableDownsample;
			scalableView = _scalableView;
			surfaceOpacity = _surfaceOpacity;
		}
	}
}
