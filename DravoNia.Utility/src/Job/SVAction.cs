using System;

namespace DravoNia.Utility.Job
{
    /// <summary>
    /// Atomic action of job
    /// </summary>
    public abstract class SVAction : IDisposable
    {
        /// <summary>
        /// Action name
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// State
        /// </summary>
        public SVActionStatus Status
        {
            get;
            private set;
        }

        /// <summary>
        /// Captured exceptions
        /// </summary>
        public Exception ThrownException
        {
            get;
            private set;
        }

        /// <summary>
        /// Disposable object marker
        /// </summary>
        public bool IsDisposed
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SVAction()
        {
            // Every action starts NotInitialized; InitState moves it to Ready or Failed.
            Status = SVActionStatus.NotInitialized;
            ThrownException = null;
        }


        /// <summary>
        /// Destructor
        /// </summary>
        ~SVAction()
        {
            // From the finalizer, disposing is false, so overrides must not touch other managed
            // objects then.
            Dispose(false);
        }

        /// <summary>
        /// Disposer for automation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// User defined disposer
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // Only sets the flag; InitState, Do and Undo do not check it.
                IsDisposed = true;
            }
        }

        /// <summary>
        /// Initialize action. Allocate variables, check parameters or resources and so on.
        /// </summary>
        /// <returns>Initialization success or failure</returns>
        protected abstract bool OnInitState();

        /// <summary>
        /// Do action. It is core of action
        /// </summary>
        /// <returns>Execution success or failure</returns>
        protected abstract bool OnDo();

        /// <summary>
        /// Do undo. To rollback action.
        /// </summary>
        /// <returns>Undo success or failure</returns>
        protected abstract bool OnUndo();

        /// <summary>
        /// ReInitialize when resume
        /// </summary>
        public void InitState()
        {
            try
            {
                if (OnInitState())
                {
                    Status = SVActionStatus.Ready;
                }
                else
                {
                    Status = SVActionStatus.Failed;
                }
            }
            catch (Exception ex)
            {
                // Never reset on a later success, so it holds the last caught exception even when
                // Status is not Failed.
                ThrownException = ex;
                Status = SVActionStatus.Failed;
            }
        }
        /// <summary>
        /// Runs whatever the current Status is. Exceptions never escape, so callers read Status and
        /// ThrownException.
        /// </summary>
        public void Do()
        {
            // Set before OnDo so Status reads Running while it executes.
            Status = SVActionStatus.Running;
            try
            {
                if (OnDo())
                {
                    Status = SVActionStatus.Executed;
                }
                else
                {
                    Status = SVActionStatus.Failed;
                }
            }
            catch (Exception ex)
            {
                ThrownException = ex;
                Status = SVActionStatus.Failed;
            }
        }
        /// <summary>
        /// Success returns to Ready, so the action can be done again. Undo never passes through
        /// Running.
        /// </summary>
        public void Undo()
        {
            try
            {
                if (OnUndo())
                {
                    Status = SVActionStatus.Ready;
                }
                else
                {
                    Status = SVActionStatus.Failed;
                }

            }
            catch (Exception ex)
            {
                ThrownException = ex;
                Status = SVActionStatus.Failed;
            }
        }
    }
}
