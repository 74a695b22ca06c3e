using DravoNia.Recipe;
using DravoNia.Modeling;
using System.Text;

namespace ValbeVio.SVTracking.MotilityTracking
{
    /// <summary>
    /// A tracking recipe whose settings come from an external parameter file. It exports only the
    /// channel, the mask and the file path.
    /// </summary>
    [System.Serializable]
    [ModelValue]
    public class PluginTrackingSubRecipe : MotilityTrackingSubRecipe, ISubRecipe
    {
        // File path to the parameter file
        public string ParameterFilePath { get; set; }


        /// <summary>
        /// Clone this object.
        /// It is important to note that cloning does NOT copy all the elements
        /// contained in the recipe -- merely those necessary for an IP to alter the recipe;
        /// specifically, the number of images and trajectories
        /// are NOT copied.  If you desire to copy those elements, please do so after cloning.
        /// Reasoning:  An IP needs to clone the recipe to alter one parameter before
        /// propogating through its DTL, and the inclusion of the other elements would be
        /// detrimental to performance.
        /// </summary>
        public new ISubRecipe Clone()
        {
            // The base Clone fills in the shared parameters. The path is copied afterwards because
            // the base type has no such field.
            var clone = new PluginTrackingSubRecipe();
            base.Clone(clone);
            clone.ParameterFilePath = this.ParameterFilePath;

            return clone;
        }

        /// <summary>
        /// Hides the base method rather than overriding it. A call through a
        /// MotilityTrackingSubRecipe reference runs the base export instead.
        /// </summary>
        public new string ToExportString()
        {
            string DELIM = RecipeBase.DELIMITER;
            string CMT = RecipeBase.COMMENT_CHAR;

            var sb = new StringBuilder();
            sb.AppendLine("Plugin");
            sb.Append(ChannelIndex.ToString());
            sb.AppendLine(DELIM + CMT + "Channel index");
            sb.Append(MaskIndex.ToString());
            sb.AppendLine(DELIM + CMT + "Mask index");
            // A null path appends nothing, leaving only the delimiter and comment on this line.
            sb.Append(ParameterFilePath);
            sb.AppendLine(DELIM + CMT + "Params file path");
            return sb.ToString();
        }
    }
}
