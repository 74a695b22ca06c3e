using System;

namespace DravoNia.Utility
{
    /// <summary>
    /// This result attribute indicates to the recipe that this item should appear in the results pane.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class ResultAttribute : Attribute
    {
        private string desc;

        /// <summary>
        /// This is used to specify the description.
        /// </summary>
        public string Description {
            get {
                return desc;
            }
            set {
                desc = value;
            }
        }

        /// <summary>
        /// ResultAttribute constructor with default description.
        /// </summary>
        public ResultAttribute() {
            // Defaults to an empty description so readers never see null from the parameterless
            // form.
            desc = "";
        }

        /// <summary>
        /// ResultAttribute constructor with a description
        /// </summary>
        /// <param name="desc">The result description.</param>
        public ResultAttribute(string desc) {
            this.desc = desc;
        }
    }
}
