/*
 * String constants for documentation categories, each tagged with a DocumentCategory attribute
 * carrying the same name, a summary and, for nested categories, parent category names; plus a wiki
 * table header for hotkey listings.
 */
using System;

namespace DravoNia.Modeling.Documentation
{
    public static class AttributeConstants
    {
        /// <summary>
        /// Separator for lists of category names; it matches the comma used inside the Categories
        /// values below, such as "Recipe Console Controls,Controls".
        /// </summary>
        public const string DELIM = ",";

        [DocumentCategory(
             "Modules",
             Summary =
                "A module is a packageable set of unique interfaces and methods that let the different functionalities be packaged for different customers."
        )]
        public const string MODULE_CATEGORY = "Modules";

        [DocumentCategory("Operator Group", Summary = "A group of operations to apply to images.")]
        public const string OP_GROUP_CATEGORY = "Operator Group";

        [DocumentCategory(
             "Tools",
             Summary =
                "Tools are special interface options that let users specify actions to perform on an image."
        )]
        public const string TOOL_CATEGORY = "Tools";

        [DocumentCategory("Wizards", Summary = "Wizards are tools that let users create and modify various procedures.")
        ]
        public const string WIZARD_CATEGORY = "Wizards";

        [DocumentCategory(
             "GalleryView",
             Summary =
                 "GalleryViewer transforms selected objects into a gallery view to allow users to examine them more closely."
        )]
        public const string GALLERYVIEW_CATEGORY = "GalleryView";

        [DocumentCategory("Controls", Summary = "Contains all unique controls.")]
        public const string CONTROL_CATEGORY = "Controls";

        [DocumentCategory("Data Views", Summary = "Displays/visualizes data for user consumption.")]
        public const string DATA_VIEW_CATEGORY = "Data Views";

        /// <summary>
        /// Categories names the parent category, spelled exactly as another constant's value here.
        /// </summary>
        [DocumentCategory(
             "Recipe Console Controls",
             Summary = "All the controls that make up the display and interaction with the recipe console.",
             Categories = "Controls"
        )]
        public const string RECIPE_CONSOLE_CONTROLS_CATEGORY = "Recipe Console Controls";

        /// <summary>
        /// Two parents joined by DELIM with no space after the comma: the recipe console controls
        /// category and Controls.
        /// </summary>
        [DocumentCategory(
             "Recipe Console Parameter Controls",
             Summary = "The controls that are displayed to update specific recipe parameters in the Recipe Console",
             Categories = "Recipe Console Controls,Controls"
        )]
        public const string RECIPE_CONSOLE_PARAMETER_CONTROLS_CATEGORY = "Recipe Console Parameter Controls";

        [DocumentCategory(
             "Light Weight Wizard Recipe Views",
             Summary =
                "The controls that make up the display of indvidual recipe controls in the light weigh wizard.",
             Categories = "Recipe Console Controls"
        )]
        public const string LIGHTWEIGTH_WIZARD_RECIPE_VIEWS_CATEGORY = "Light Weight Wizard Recipe Views";

        /// <summary>
        /// Wiki markup that opens a table with Action and Hotkey header cells, its lines joined by
        /// CRLF; it ends after a row separator with no closing marker, so the user must append the
        /// rows and the table end.
        /// </summary>
        public const string HOTKEY_TABLE_HEADER = "{| class='wikitable'\r\n|-\r\n! Action\r\n! Hotkey\r\n|-\r\n";
    }
}
