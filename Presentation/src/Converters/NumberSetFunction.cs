/*
 * Names the statistics that can be taken over a set of numbers.
 */
namespace ValbeVio.Presentation.Converters
{
    public enum NumberSetFunction { Min, Max, Median, Mean, LowerQuartile, UpperQuartile };
}
