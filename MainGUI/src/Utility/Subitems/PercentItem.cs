/*
 * Pairs a percentage with a display name, formatting the name with ZoomControl.FormatZoomText when
 * none is given; ToString returns that name.
 */
using ValbeVio.MainGUI.Views.Imaging.Subcontrols;

namespace ValbeVio.MainGUI.Utility.Subitems {
	public class PercentItem {

		public string Name;
		public float Percent;

		public PercentItem(float percent, string name) {
			this.Percent = percent;
			this.Name = name;
		}

		public PercentItem(float percent) {
			Percent = percent;
			Name = ZoomControl.FormatZoomText(percent);
		}

		public override string ToString() => Name;
	}
}
