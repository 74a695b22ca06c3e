namespace ValbeVio.SVEnhancement.Properties
{
    /// <summary>
    /// The module's resources (Resources.resx): the record switch images of the operations panel.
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
                    resourceMan = new System.Resources.ResourceManager("ValbeVio.SVEnhancement.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap OnSwitch
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("OnSwitch"); }
        }

        internal static System.Drawing.Bitmap OffSwitch
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("OffSwitch"); }
        }
    }
}
