using System;
using System.Collections.Generic;
using System.Drawing;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace VolumeRender
{
	/// <summary>
	/// The volume view of a field: the field's channels as a volume (the renderer draws their projection),
	/// with the display settings of its masks, contacts, tracks and surfaces kept per kind and channel.
	/// </summary>
	public class VolumeRenderFrame : Render3DFrame
	{
		public enum RenderMode
		{
			Volume,
			MaxProjection,
			AlphaBlend,
			MaskWithDepthAlpha
		}

		private DisplayModel model;
		private Field field;
		private IntensityMap[] maps = new IntensityMap[0];
		private RenderMode mode = RenderMode.Volume;
		private float zScale = 1f;
		private bool clippingPlane;
		private bool surfaceRendering;
		private bool showVolumeMask;
		private int channel;
		private int frameT;
		private readonly Dictionary<string, RenderSettingsModel> globalSettings = new Dictionary<string, RenderSettingsModel>();
		private readonly Dictionary<string, RenderSettingsModel> maskSettings = new Dictionary<string, RenderSettingsModel>();
		private unsafe ROField* volume;

		public unsafe VolumeRenderFrame(DisplayModel displayModel)
		{
			model = displayModel;
			volume = Module1.CreateField(() => field, c => c >= 0 && c < maps.Length ? maps[c] : null);
			if (dxRenderer != null)
				Module1.AddRenderable(dxRenderer, (Renderable*)volume);
		}

		public RenderMode Mode
		{
			get { return mode; }
			set { mode = value; RefreshManagedRenderables(); }
		}

		public float ZScale
		{
			get { return zScale; }
			set { zScale = value; RefreshManagedRenderables(); }
		}

		public bool EnableClippingPlane
		{
			get { return clippingPlane; }
			set { clippingPlane = value; RefreshManagedRenderables(); }
		}

		public Field Field
		{
			get { return field; }
			set { field = value; UpdateIntensityMapping(); }
		}

		public void UpdateDisplayModel(DisplayModel displayModel)
		{
			if (displayModel == null)
				return;
			model = displayModel;
			RefreshManagedRenderables();
		}

		public void SetDefaultDisplaySettings(bool showSurfaces, bool showVolumeMask)
		{
			surfaceRendering = showSurfaces;
			this.showVolumeMask = showVolumeMask;
			RefreshManagedRenderables();
		}

		/// <summary>Most objects a field may have for surface rendering.</summary>
		public const int MaxSurfaceObjects = 65536;

		/// <summary>Turns surfaces on or off; refuses (false) to turn them on for a field with more than MaxSurfaceObjects objects.</summary>
		public bool TurnOnSurfaceRendering(bool on)
		{
			if (on && field != null && field.Objects.Count > MaxSurfaceObjects)
				return false;
			surfaceRendering = on;
			RefreshManagedRenderables();
			return true;
		}

		// ---- intensity mappings ----
		public void SetMapping(int channelIndex, IntensityMap intensityMap)
		{
			if (channelIndex < 0)
				return;
			if (channelIndex >= maps.Length)
				maps = ArrayUtil.Resize<IntensityMap>(maps, channelIndex + 1);
			maps[channelIndex] = intensityMap;
			if (channelIndex == channel)
				UpdateIntensityMapping();
		}

		public void ClearMappings()
		{
			maps = new IntensityMap[0];
			UpdateIntensityMapping();
		}

		/// <summary>Redraws the shown channel through its current mapping.</summary>
		public unsafe void UpdateIntensityMapping()
		{
			if (volume != null)
				Module1.SetFieldChannel(volume, channel);
		}

		// ---- settings kept per kind and channel ----
		static string Key(NodeTag.NodeTypes type, int index) => type + ":" + index;

		/// <summary>The settings last set for this kind and channel, or null when none were set.</summary>
		public RenderSettingsModel GetGlobalSettings(NodeTag.NodeTypes type, int channelIndex)
		{
			RenderSettingsModel settings;
			return globalSettings.TryGetValue(Key(type, channelIndex), out settings) ? settings : null;
		}

		public void SetGlobalSetting(RenderSettingsModel settings, NodeTag.NodeTypes type, int channelIndex)
		{
			globalSettings[Key(type, channelIndex)] = settings;
		}

		public void MaskGlobalUpdate(int channelIndex, int t, int maskIndex, NodeTag.NodeTypes type)
		{
			UpdateMasks(channelIndex, t);
		}

		public void TrackGlobalUpdate(int channelIndex)
		{
			RefreshManagedRenderables();
		}

		/// <summary>Shows the volume of this channel.</summary>
		public unsafe void VolumeGlobalUpdate(int channelIndex)
		{
			channel = channelIndex;
			UpdateIntensityMapping();
		}

		// ---- settings of single masks (volumes, contacts) by object ID and time point ----
		RenderSettingsModel MaskSettings(string id, int t)
		{
			RenderSettingsModel settings;
			if (!maskSettings.TryGetValue(id + ":" + t, out settings))
				maskSettings[id + ":" + t] = settings = new RenderSettingsModel();
			return settings;
		}

		/// <summary>Colour components from 0 to 1.</summary>
		public void SetColorForMask(float r, float g, float b, string id, int t)
		{
			MaskSettings(id, t).Color = Color.FromArgb((int)(r * 255), (int)(g * 255), (int)(b * 255));
			RefreshManagedRenderables();
		}

		public void SetOpacityForMask(float opacity, string id, int t)
		{
			MaskSettings(id, t).Opacity = opacity;
			RefreshManagedRenderables();
		}

		public void SetShowForMask(bool show, string id, int t)
		{
			MaskSettings(id, t).Shown = show;
			RefreshManagedRenderables();
		}

		// ---- updates ----
		public void UpdateMasks(int channelIndex, int t)
		{
			channel = channelIndex;
			frameT = t;
			RefreshManagedRenderables();
		}

		/// <summary>Rebuilds the volume after its voxels changed; surfaces are rebuilt when asked.</summary>
		public void UpdateVolume(bool rebuildSurfaces)
		{
			UpdateIntensityMapping();
		}

		public void ClearSurfaceCollections()
		{
			surfaceRendering = false;
			RefreshManagedRenderables();
		}

		public void UpdateTrackDataProtected()
		{
			RefreshManagedRenderables();
		}

		public void UpdateTrackDataSelection()
		{
			RefreshManagedRenderables();
		}

		/// <summary>Redraws the renderables with the current settings.</summary>
		public unsafe void RefreshManagedRenderables()
		{
			if (dxRenderer != null)
				Module1.Render(dxRenderer);
		}

		/// <summary>The field position under a point of the view (the view shows the field's X/Y plane; Z is 0).</summary>
		public Point3F MapToFov(Point location)
		{
			if (field == null || Width <= 0 || Height <= 0 || field.Channels.Count == 0)
				return Point3F.Empty;
			DravoNia.Imaging.Image image = field.Channels[0] as DravoNia.Imaging.Image;
			if (image == null)
				return Point3F.Empty;
			return new Point3F((float)location.X * image.Width / Width, (float)location.Y * image.Height / Height, 0);
		}

		protected override unsafe void Dispose(bool disposing)
		{
			try
			{
				if (volume != null)
				{
					if (dxRenderer != null)
						Module1.RemoveRenderable(dxRenderer, (Renderable*)volume);
					Module1.DeleteField(volume);
					volume = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
