using System.Collections.Generic;
using System.Linq;

namespace DravoNia.Utility
{
  /// <summary> Provides RAII idiom for PropertyChangedBase to speed up blocks of property changes and notify all at once when block closes. </summary>
  /// do not instantiate directly!  Call <see cref="PropertyChangedBase.Scope"/> instead.
  public sealed class PropertyChangedScope : System.IDisposable
  {
    public PropertyChangedBase Target { get; private set; }
    public bool SavedEnabledState { get; private set; }
    public HashSet<string> Changed { get; private set; }
    public bool HasChanges { get => this.Changed.Count > 0;  }
    /// <summary>
    /// The reset key marks that every property changed; when present, the final notice is sent with
    /// an empty name list.
    /// </summary>
    public bool AllChanged { get => this.Changed.Contains( PropertyChangedBase.ResetKey );  } //// is set by property changed, using different hash, so it is avoided by the set itself, but needs to be checked later
    public bool? NotifyAfterLast { get; set; } //// normally we notify only if there were actually changes, but in some cases we want to notify always (like when scoped around clearing of one big list and modifying of other, or even re-creation, all may be nulls by then).  That's the purpose of this.

    public bool NotifyAlwaysReset { get; set; } //// if changed, maintain 'all reset' rather than set of properties that could entirely overwhelm the internal HashSet memory-wise

    internal PropertyChangedScope( PropertyChangedBase target, bool? notifyAfterLast, bool notifyAlwaysReset )
    {
      this.Target = target;
      this.SavedEnabledState = target.PropertyChangedEnabled;
      // Change notifications raised inside the scope are collected instead of sent until the
      // outermost scope is disposed.
      this.Target.PropertyChangedEnabled = false; //// unregister from event and already collect those that are done inside of the scope.  Happens only if top-level scope.
      this.Changed = new HashSet<string>();
      this.NotifyAfterLast = notifyAfterLast;
      this.NotifyAlwaysReset = notifyAlwaysReset;
    }

    public void Dispose()
    {
      // Assumes this scope is the top of the target's stack; disposing scopes out of order pops
      // the wrong one.
      this.Target.Scopes.Pop();
      if ( this.Target.Scopes.Count == 0 )
      {
        this.Target.Scopes = null; //// this will make subsequent calls handle immediately from now on
        this.Target.PropertyChangedEnabled = this.SavedEnabledState; //// restore the old state
        // With NotifyAfterLast null, notice is sent only if something changed; true or false
        // overrides that. An empty array stands for a full reset.
        if ( this.NotifyAfterLast ?? this.HasChanges ) this.Target.ForcePropertyChangedIfEnabled( //// force-notify those we recorded during this block if enabled, or if we explicity wish to notify.
          this.NotifyAlwaysReset || this.AllChanged ? new string[0] : this.Changed.ToArray() );
      }
      else this.Target.Scopes.Peek().Changed.UnionWith( this.Changed ); //// if this was a nested scope, pass the changed to outer one so that single set's changes notice is generated at the end of the outer scope.
    }
  }
}
