namespace ValbeVio.MainGUI
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	internal class ViewerResource
	{
		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					global::System.Resources.ResourceManager resourceManager = (resourceMan = new global::System.Resources.ResourceManager("SVCell.MainGUI.ViewerResource", typeof(ViewerResource).Assembly));
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static System.Drawing.Bitmap ActualSize
		{
			get
			{
				object @object = ResourceManager.GetObject("ActualSize", resourceCulture);
				return (System.Drawing.Bitmap)@object;
			}
		}

		internal static System.Drawing.Bitmap BestFit
		{
			get
			{
				object @object = ResourceManager.GetObject("BestFit", resourceCulture);
				return (System.Drawing.Bitmap)@object;
			}
		}

		internal static System.Drawing.Bitmap FitToWindow
		{
			get
			{
				object @object = ResourceManager.GetObject("FitToWindow", resourceCulture);
				return (System.Drawing.Bitmap)@object;
			}
		}

		internal static System.Drawing.Icon HighlightRange
		{
			get
			{
				object @object = ResourceManager.GetObject("HighlightRange", resourceCulture);
				return (System.Drawing.Icon)@object;
			}
		}

		internal static System.Drawing.Bitmap ZoomIn
		{
			get
			{
				object @object = ResourceManager.GetObject("ZoomIn", resourceCulture);
				return (System.Drawing.Bitmap)@object;
			}
		}

		internal static System.Drawing.Bitmap ZoomOut
		{
			get
			{
				object @object = ResourceManager.GetObject("ZoomOut", resourceCulture);
				return (System.Drawing.Bitmap)@object;
			}
		}

		internal static System.Drawing.Bitmap ZoomToSmall
		{
			get
			{
				object @object = ResourceManager.GetObject("ZoomToSmall", resourceCulture);
				return (System.Drawing.Bitmap)@object;
			}
		}

		internal ViewerResource()
		{
		}
	}
}
