namespace ValbeVio.MainGUI
{
    /// <summary>
    /// Called on the main thread when an ObjectManager load has finished; the worker holds the
    /// loaded models or the exception.
    /// </summary>
    public delegate void LoadCompleteEvent(ObjectManager.LoadWorker worker);
}
