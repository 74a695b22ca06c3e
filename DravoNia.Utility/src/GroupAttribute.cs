using System;

namespace DravoNia.Utility
{
    /// <summary>
    /// This group attribute is used for methods that are grouped together in terms of similar functionality.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class GroupAttribute : Attribute
    {
        private string name;

        /// <summary>
        /// This is used to specify the grouping.
        /// </summary>
        public string Group {
            get {
                return name;
            }
            set {
                name = value;
            }
        }

        /// <summary>
        /// GroupAttribute default constructor. The group name defaults to "Misc".
        /// </summary>
        public GroupAttribute() {
            // The parameterless form puts methods under "Misc" rather than leaving the group null.
            name = "Misc";
        }
        /// <param name="name">The parameter name.</param>
        /// <summary>
        /// GroupAttribute constructor with group name.
        /// </summary>
        public GroupAttribute(string name) {
            // Stored as given; a null name is not replaced with "Misc".
            this.name = name;
        }
    }
}
