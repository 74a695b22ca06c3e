namespace AlgInterface_m
{
    public enum Magnification_e { }
    public enum AlgCellType_e { }
    public partial class SVCellAlgInterfaceWrapper
    {
    }
}
