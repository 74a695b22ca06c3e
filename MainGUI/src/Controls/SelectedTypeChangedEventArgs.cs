/*
 * Event data for a selected-type change, holding the old and new type per instance plus a static
 * type history shared by all instances.
 */
using System;

namespace ValbeVio.MainGUI.Controls
{
  public  class SelectedTypeChangedEventArgs : EventArgs
  {
      [System.Diagnostics.DebuggerStepThrough]
      public SelectedTypeChangedEventArgs(Type oldType, Type newType)
      {
          this.oldType = oldType;
          this.newType = newType;
          // Shifts the prior newType into lastType, so constructing with A then B makes LastType
          // read A on every instance.
          if (latestType != null ) lastType = latestType;
          latestType = newType;

      }
      static Type lastType;
      static Type latestType;
      readonly Type newType;
      readonly Type oldType;

      public Type LastType => lastType;
      public Type OldType => oldType;
      public Type NewType => newType;
  }
}
