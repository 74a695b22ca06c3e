/*
 * Contract for objects whose data loads later through a job controller, with events reporting
 * completion or failure.
 */
using System;
using DravoNia.Utility;

namespace DravoNia.Modeling
{
    public interface IDelayLoaded
    {
        bool AutoLoad { get; set; }
        bool Loaded { get; set; }
        void Load(IJobController pv);
        void StopLoading();

        event EventHandler LoadEnded;
        event EventHandler<LoadErrorEventArgs> LoadError;
    }
}
