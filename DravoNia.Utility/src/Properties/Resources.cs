using System.Drawing;
using System.Drawing.Imaging;

namespace DravoNia.Utility.Properties
{
	/// <summary>
	/// Resources of the library. The grayscale palette image is an 8-bit indexed bitmap whose
	/// palette maps each index to the gray of the same level.
	/// </summary>
	internal static class Resources
	{
		internal static Bitmap GrayscalePaletteImage
		{
			get
			{
				var bmp = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
				ColorPalette pal = bmp.Palette;
				for (int i = 0; i < pal.Entries.Length; i++)
					pal.Entries[i] = Color.FromArgb(i, i, i);
				bmp.Palette = pal;
				return bmp;
			}
		}
	}
}
