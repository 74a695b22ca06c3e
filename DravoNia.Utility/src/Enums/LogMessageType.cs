namespace DravoNia.Utility.Enums
{
    /// <summary>
    /// The kind of a log message (MainGUI's FieldData.TryToLog logs Error and Debug messages).
    /// </summary>
    public enum LogMessageType
    {
        Debug,
        Info,
        Error
    }
}
