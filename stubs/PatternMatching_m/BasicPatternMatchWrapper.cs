namespace PatternMatching_m
{
    public class BasicPatternMatchWrapper
    {
    }
}
