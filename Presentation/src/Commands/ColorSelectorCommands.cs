/*
 * Holds two application-wide Prism composite commands in static fields, and a proxy class exposes
 * the same two commands as instance properties, since WPF data binding reaches properties on an
 * object rather than static fields.
 */
using Microsoft.Practices.Prism.Commands;

namespace ValbeVio.Presentation.Commands
{
    public static class ColorSelectorCommands
    {
        public static CompositeCommand CloseCommand = new CompositeCommand();
        public static CompositeCommand CompleteSelectionCommand = new CompositeCommand();
    }
    public class ColorSelectorCommandsProxy
    {
        public CompositeCommand CloseCommand
        {
            get { return ColorSelectorCommands.CloseCommand; }
        }
        public CompositeCommand CompleteSelectionCommand
        {
            get { return ColorSelectorCommands.CompleteSelectionCommand; }
        }
    }
}
