using ValbeVio.MainGUI.Utility;

using DravoNia.Modeling;
using DravoNia.Imaging;

namespace ValbeVio.SVRecognition.SoftMatching
{
    public enum SoftMatchingMultiDontWantRegionType
    {
        Unassigned = 0,
        DontWant1,
        DontWant2,
        DontWant3,
        DontWant4,
        DontWant5,
        DontWant6,
        DontWant7,
        DontWant8,

        /// <summary>
        /// NumTypes stays last so it equals the count of entries before it, Unassigned included:
        /// nine here.
        /// </summary>
        NumTypes  // The number of types in this enum
    };

    /// <summary>
    /// An enum for assigning multiple types of regions when doing multiclass training
    /// </summary>
    public enum SoftMatchingMultiWantRegionType
    {
        Unassigned = 0,
        Want1,
        Want2,
        Want3,
        Want4,

        /// <summary>
        /// Five entries precede NumTypes, so its value is five.
        /// </summary>
        NumTypes  // The number of types in this enum
    };

    /// <summary>
    /// A fairly basic enum for the original four-classer.
    /// </summary>
    public enum SoftMatchingRegionType
    {
        Unassigned = 0,
        DontWant,
        Background,
        Want,

        /// <summary>
        /// Four entries precede NumTypes, so its value is four.
        /// </summary>
        NumTypes  // The number of types in this enum
    };


}
