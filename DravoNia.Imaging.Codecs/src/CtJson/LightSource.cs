/*
 * Holds a light's name with its exposure and luminance lists, and renders whichever of them are
 * set as comma-separated key:value text for display.
 */
using System.Text;
using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs.CtJson
{
	/// <summary>
	/// Specifies the lighting used for a particular Channel.
	/// </summary>
	public class LightSource
	{
		public string Name;
		public int[] Exposures;
		public int[] Luminances;

		public override string ToString()
		{
			StringBuilder b = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(Name))
				b.AppendFormat("wavelength:\"{0}\"", Name);
			if (b.Length > 0) b.Append(", ");
			// Each non-empty array goes through StringUtil.FormatCompact with "..." as its marker
			// argument.
			if (!Exposures.IsNullOrEmpty())
				b.AppendFormat("exposure:{0}", StringUtil.FormatCompact(Exposures, "...", null, false));
			if (b.Length > 0) b.Append(", ");
			if(!Luminances.IsNullOrEmpty())
				b.AppendFormat("luminance:{0}", StringUtil.FormatCompact(Luminances, "...", null, false));
			return b.ToString();
		}
	}
}
