/*
 * Declares routed commands for the recipe wizard and recipe manager views; none carries an input
 * gesture, so each fires only from a command source or binding that names it.
 */
using System.Windows.Input;

namespace ValbeVio.Presentation.Commands
{
    public static class RecipeWizardCommands
    {
        public static readonly RoutedUICommand OpenWizard = new RoutedUICommand("Open Wizard", "Open Wizard", typeof(RecipeWizardCommands));
        public static readonly RoutedUICommand ShowHelp = new RoutedUICommand("Show Help", "Show Help", typeof(RecipeWizardCommands));
        /// <summary>
        /// The displayed text is "Run Recipe" while the command name is the shorter "Run";
        /// PreviewRecipe splits the same way.
        /// </summary>
        public static readonly RoutedUICommand RunRecipe = new RoutedUICommand("Run Recipe", "Run", typeof(RecipeWizardCommands));
        public static readonly RoutedUICommand PreviewRecipe = new RoutedUICommand("Preview Recipe", "Preview", typeof(RecipeWizardCommands));
        public static readonly RoutedUICommand OpenRecipeManager = new RoutedUICommand("OpenRecipeManager", "OpenRecipeManager", typeof(RecipeWizardCommands));
        /// <summary>
        /// Expand and Collapse are two distinct commands, so a handler bound to one never receives
        /// the other.
        /// </summary>
        public static readonly RoutedUICommand Expand = new RoutedUICommand("Expand", "Expand", typeof(RecipeWizardCommands));
        public static readonly RoutedUICommand Collapse = new RoutedUICommand("Collapse", "Collapse", typeof(RecipeWizardCommands));
    }
}
