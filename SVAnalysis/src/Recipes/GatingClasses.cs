using System.Xml.Serialization;

using ValbeVio.MainGUI.Utility;
using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.Recipe;
using DravoNia.Modeling;

namespace ValbeVio.SVAnalysis.Recipes
{
    /// <summary>
	/// Specifies an operator between two or more filtering criteria.
	/// For example:
    /// If A "And" B
    /// then display the goodies.
	/// </summary>
	public enum GatingCompoundOp
	{
		/// <summary>
		/// Joins the two filter rules so that both must hold.
		/// </summary>
		And,
		Or,
		/// <summary>
		/// Only one filter rule applies, so no join is made.
		/// </summary>
		None
	}

    /// <summary>
    /// A simple enumeration of criteria based on the value of a measurement.
    /// Think of it this way:
    /// 
    /// If
    ///      X-axis parameter "IsBetween" 3000 and 3500
    ///      "Or"
    ///      Y-axis parameter "IsLessThan" 9
    /// Then 
    ///      display all the goodies.
    /// </summary>
    public enum GatingFilterCriteria
    {
        // Relational operators
        IsEqual,
        IsNotEqual,
        IsLessThan,
        IsGreaterThan,
        /// <summary>
        /// Keeps values that lie inside a lower and an upper bound, such as 3000 to 3500.
        /// </summary>
        IsBetween,
        IsNotBetween
    };
}
