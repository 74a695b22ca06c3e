/*
 * Holds four app-wide Prism composite commands for a recipe image set, plus a proxy exposing them
 * as instance properties. Every caller shares the static fields, so commands registered with one
 * from any view model all run when it fires.
 */
using Microsoft.Practices.Prism.Commands;

namespace ValbeVio.Presentation.Commands
{
    public static class RecipeImageSetCommands
    {
        public static CompositeCommand RemoveCommand = new CompositeCommand();
        public static CompositeCommand AddImageCommand = new CompositeCommand();
        public static CompositeCommand DrawCommand = new CompositeCommand();
        public static CompositeCommand PreviewCommand = new CompositeCommand();
    }

    /// <summary>
    /// Each getter returns the static field itself, so every proxy instance hands XAML the same
    /// command objects.
    /// </summary>
    public class RecipeImageSetCommandsProxy
    {
        public CompositeCommand RemoveCommand { get { return RecipeImageSetCommands.RemoveCommand; } }
        public CompositeCommand AddImageCommand { get { return RecipeImageSetCommands.AddImageCommand; } }
        public CompositeCommand DrawCommand { get { return RecipeImageSetCommands.DrawCommand; } }
        public CompositeCommand PreviewCommand { get { return RecipeImageSetCommands.PreviewCommand; } }
    }
}
