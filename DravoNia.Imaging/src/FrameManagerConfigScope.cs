/*
 * Saves a clone of a FrameManager's configuration when constructed and writes it back on Dispose,
 * so changes made through Active inside a using block are reverted.
 */
using System;

namespace DravoNia.Imaging
{
  public class FrameManagerConfigScope : IDisposable
  {
    public FrameManager Manager { get; internal set; }

    public FrameManagerConfig Active
    {
      get { return Manager.Config; }
      set { Manager.Config = value; }
    }

    public bool Outermost
    {
      get { return Manager.Config == Active; }
    }

    public FrameManagerConfig Ambient;

    /// <summary>
    /// The parameterless form binds to FrameManager.Default.
    /// </summary>
    public FrameManagerConfigScope()
      : this(FrameManager.Default)
    {
    }

    public FrameManagerConfigScope(FrameManager manager)
    {
      Manager = manager;
      Ambient = manager.Config.Clone();
    }

    public void Dispose()
    {
      Manager.Config = Ambient;
    }
  }
}
