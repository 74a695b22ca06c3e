using System.Text;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>Turns identifiers into display text: "ByMeanIntensity" and "By_mean" become "By Mean Intensity", "By mean".</summary>
    public class HumanizeConverter
    {
        public string Humanize(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            var sb = new StringBuilder(name.Length + 8);
            for (int i = 0; i < name.Length; i++)
            {
                char ch = name[i];
                if (ch == '_')
                {
                    sb.Append(' ');
                    continue;
                }
                // A word starts at an upper-case letter after a lower-case one or a digit, or at
                // the last capital of an acronym that a lower-case letter follows ("XYPlane").
                if (i > 0 && char.IsUpper(ch) && name[i - 1] != '_' &&
                    (!char.IsUpper(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]))))
                    sb.Append(' ');
                sb.Append(ch);
            }
            return sb.ToString();
        }
    }
}
