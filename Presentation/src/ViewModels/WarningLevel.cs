/*
 * Message severity levels, in order from Error down to LowPriority.
 */
namespace ValbeVio.Presentation.ViewModels
{
    public enum WarningLevel { Error, Warning, Info, LowPriority }
}
