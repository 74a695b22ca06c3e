using System;
using System.Diagnostics;
using System.ComponentModel;

namespace DravoNia.Utility
{
  /// <summary> Simple (event) host of one "object data" item.  Is useful for simple communication between layers (enables reuse of EventHandler delegate, so there is no need for any other user defined delegate types). </summary>
  public class DataEventArgs : EventArgs
  {
    /// <summary>
    /// Lets handlers replace the payload so the raiser can read back a changed value.
    /// </summary>
    protected object data;
    public object Data { get => data; set => data = value; }
    [DebuggerStepThrough]
    public DataEventArgs( object data ) { this.data = data; }
  }

  /// <summary> Same as <see cref="DataEventArgs"/>, but allows also to stop processing inside event handlers.</summary>
  public class DataCancelEventArgs : CancelEventArgs
  {
    /// <summary>
    /// Same replaceable payload as DataEventArgs, plus Cancel for handlers to stop processing.
    /// </summary>
    protected object data;
    public object Data { get => data; set => data = value; }
    [DebuggerStepThrough]
    public DataCancelEventArgs( bool cancel, object data ) { this.Cancel = cancel; this.Data = data; }
  }
}
