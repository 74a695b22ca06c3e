/*
 * Lets callers register one more close command that takes an object parameter.
 */
using Microsoft.Practices.Prism.Commands;

namespace ValbeVio.Presentation.Interfaces {
    public interface IProcedureControlPresenter {
        void RegisterCloseCommand(DelegateCommand<object> extra);
    }
}
