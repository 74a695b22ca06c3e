namespace ValbeVio.SVEnhancement.Utility
{
    /// <summary>
    /// Numbers of the vision wizard requirements that the parameter views implement ([Spec]).
    /// </summary>
    internal static class Specs
    {
        public const int VisionWizard_558 = 558;
        public const int VisionWizard_560 = 560;
        public const int VisionWizard_561 = 561;
    }
}
