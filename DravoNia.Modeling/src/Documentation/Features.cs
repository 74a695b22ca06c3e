namespace DravoNia.Modeling.Documentation
{
    /// <summary>
    /// Numbers of product features that SpecAttribute links code to.
    /// </summary>
    public static class Features
    {
        public const int SPEC_F_Open_Image = 1;
        public const int SPEC_F_Focus_Stacking_Reconstruction = 2;
        public const int SPEC_F_2D_3D_VolumeRendering = 3;
        public const int SPEC_F_MicroArray = 4;
    }
}
