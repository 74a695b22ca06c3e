/*
 * Constants shared by recipe code, among them the tag key under which RecipeList saves its URI
 * onto children, plus a helper that maps older application names to current ones.
 */
using System;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Recipe.Interface;
using DravoNia.Recipe.Models;
using DravoNia.Utility;

using Level = DravoNia.Utility.Level;


namespace DravoNia.Recipe
{
    public static class RecipeUtil
    {
        public const string DIRECTORY_ENDING = "Teaching Images";

        public const string URI_KEY = "Uri";
        public const string RECIPE_APPLY_RANGE_KEY = "Recipe Apply Range";

        static readonly LogMessenger log = new LogMessenger( "Recipe Util", Level.Info );

        // Older recipes have different potential operation names than those currently used
        public static string convertApplicationName(string oldApplicationName)
        {
            // Null or empty yields the empty string.
            if (string.IsNullOrEmpty(oldApplicationName))
                return string.Empty;

            // Only these two exact, case-sensitive names change, e.g. "Cell Count" becomes "Phase
            // Cell Count"; any other name is returned as given.
            if (oldApplicationName.Equals("Cell Count"))
                oldApplicationName = "Phase Cell Count";
            else if (oldApplicationName == "Cell Motility")
                oldApplicationName = "Phase Cell Tracking";

            return oldApplicationName;
        }


        // replacement for characters that are not allowed in windows file names
        private const char INVALID_FILE_CHARACTER_REPLACEMENT = '_';
    }
}
