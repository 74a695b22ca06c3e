/*
 * Text overlay in the bottom-left corner that shows time metadata for the current frame. Update
 * rebuilds the text on each call from the field and the time index.
 */
using System.Drawing;
using System.Text;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.Utility;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.Views.Imaging
{
	[Spec(344)]
	[Spec(346)]
	[Spec(347)]
	[Spec(348)]
	public class MetadataOverlay : TextOverlay
	{
		public MetadataOverlay()
		{
			this.Font = SystemFonts.SmallCaptionFont;
			this.Margin = 10;
			this.PositionUnscaled = DrawUtil.NaPoint;
			this.StayVisible = false;
			this.Alignment = ContentAlignment.BottomLeft;
		}

		public override void Update(DravoNia.Imaging.Field fov, DravoNia.Imaging.Image image, int z, int t)
		{
			StringBuilder sb = new StringBuilder("Time: ");
			// Without a DataManager instance only the index is shown; for example, t = 3 gives
			// "Time: (T = 3)".
			if (null != DataManager.Instance)
			{
				sb.Append(DataManager.Instance.GetTMetadataString(fov, t));
			}
			sb.Append("(T = ").Append(t).Append(")");
			this.Text = sb.ToString();
		}
	}
}
