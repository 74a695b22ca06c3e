/*
 * Holds the display options for rendering ROI features as overlays in the image viewer: a type
 * name, visibility, outline color and width, fill color and its opacity, and an activated flag.
 * Each option is a plain property over a private field, with no checks on the values. Clone
 * returns an independent copy that can be edited without touching the original.
 */
using System;
using System.Drawing;

namespace ValbeVio.MainGUI.Views.Imaging
{
	/// <summary>
	/// A class to contain the settings for rendering of RoiFeatures in the image viewer
	/// </summary>
	[Serializable]
	public class FeatureOverlaySettings : ICloneable
	{
		/// <summary>
		/// Defaults are hidden, activated, an outline width of 1.0, Color.Empty for both colors and
		/// zero fill opacity.
		/// </summary>
		private string roiTypeName = string.Empty;
		private bool isVisible = false;
		private Color outlineColor = Color.Empty;
		private float outlineWidth = 1.0f;
		private Color fillColor = Color.Empty;
		private float fillColorOpacity = 0.0f;
		private bool activated = true;
				
		public FeatureOverlaySettings ()
		{			
		}
		
		/// <summary>
		/// Implementation of the ICloneable.Clone method. Clones this entire object without affecting the original object.
		/// </summary>
		/// <returns>Clone of this object</returns>
		public object Clone()
		{
			// The object initializer can set private fields because it runs inside this class.
			// Every field is a value type or an immutable string, so the copy shares nothing that
			// a later change could reach through.
			FeatureOverlaySettings returnValue = new FeatureOverlaySettings
			{
				roiTypeName = this.roiTypeName,
				isVisible = this.isVisible,
				outlineColor = this.outlineColor,
				outlineWidth = this.outlineWidth,
				fillColor = this.fillColor,
				fillColorOpacity = this.fillColorOpacity,
				activated = this.activated
			};
			return returnValue;
		}
		
		public string RoiTypeName
		{
			get
			{
		    	return this.roiTypeName;
		  	}
		  	set
		  	{
		    	this.roiTypeName = value;
		  	}
		}
		
		public bool IsVisible
		{
			get
			{
				return this.isVisible;
			}
			set
			{
				this.isVisible = value;
			}
		}
		
		public Color OutlineColor
		{
			get
			{
		    	return this.outlineColor;
		  	}
		  	set
		  	{
		    	this.outlineColor = value;
		  	}
		}
		
		public float OutlineWidth
		{
			get
			{
		    	return this.outlineWidth;
		  	}
		  	set
		  	{
		    	this.outlineWidth = value;
		  	}
		}
		
		public Color FillColor
		{
			get
			{
		    	return this.fillColor;
		  	}
		  	set
		  	{
		    	this.fillColor = value;
		  	}
		}
		
		public float FillColorOpacity
		{
			get
			{
		    	return this.fillColorOpacity;
		  	}
		  	set
		  	{
		    	this.fillColorOpacity = value;
		  	}
		}
		
		public Boolean Activated
		{
			get
			{
		    	return this.activated;
		  	}
		  	set
		  	{
		    	this.activated = value;
		  	}
		}		
	}
}
