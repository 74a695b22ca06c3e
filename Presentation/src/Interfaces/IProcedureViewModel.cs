/*
 * Exposes a single settable type text for a procedure.
 */
namespace ValbeVio.Presentation.Interfaces {
    public interface IProcedureViewModel {
        string TypeText { get; set; }
    }
}
