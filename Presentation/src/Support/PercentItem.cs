/*
 * Pairs a fraction with a display label, which ToString returns so lists show the label.
 */
namespace ValbeVio.Presentation.Support
{
    public class PercentItem
    {
        public string Name;

        public float Percent;

        public PercentItem(float percent, string name)
        {
            Percent = percent;
            Name = name;
        }

        public PercentItem(float percent)
        {
            Percent = percent;
            // A fraction of 0.5 gives the label "50 %".
            Name = percent * 100 + " %";
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
