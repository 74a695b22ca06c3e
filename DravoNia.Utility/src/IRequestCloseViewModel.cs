using System;

namespace DravoNia.Utility
{
    /// <summary>
    /// A view model that asks the window showing it to close.
    /// </summary>
    public interface IRequestCloseViewModel
    {
        event EventHandler RequestClosed;

        void RequestClose();
    }
}
