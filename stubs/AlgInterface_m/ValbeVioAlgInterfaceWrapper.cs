// Stands in for AlgInterface_m.ValbeVioAlgInterfaceWrapper, the name some callers (001, 018) give the same
// algorithm wrapper as SVCellAlgInterfaceWrapper; joined to it so both names reach the same members.
namespace AlgInterface_m
{
    public class ValbeVioAlgInterfaceWrapper : SVCellAlgInterfaceWrapper
    {
    }
}
