namespace ValbeVio.SVRecognition.Properties
{
    /// <summary>
    /// The module's resources (Resources.resx): the recipe icon and the threshold-to-mask button image.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("ValbeVio.SVRecognition.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap WizardHat
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("WizardHat"); }
        }

        internal static System.Drawing.Bitmap ThresholdToMask
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ThresholdToMask"); }
        }
    }
}
