/*
 * Checks FormulaUtil: bracketed names are looked up in a Hashtable of variable formulas that may
 * use each other, the result comes back as a string, and bad syntax or variables that depend on
 * each other make TryParseAndCompute return false with an empty result.
 */
using System.Collections;
using DravoNia.Utility;
using Xunit;

namespace ValbeVio.Tests.Utility
{
	public class FormulaTests
	{
		[Fact]
		public void FormulaWithVariablesIsComputed()
		{
			var vars = new Hashtable { { "a", "1+2" }, { "b", "[a]*2" } };
			Assert.True(FormulaUtil.TryParseAndCompute("[b]-[a]^2/3", out string result, vars));
			// a is 3 and b is 6, so 6 - 3^2/3 = 6 - 9/3 = 3, with the power taken before the
			// division and the subtraction.
			Assert.Equal("3", result);
			// Bare names with underscores are valid on their own, with no variable table.
			Assert.True(FormulaUtil.IsValidExpression("area/perimeter_2"));
		}

		[Fact]
		public void BrokenFormulaIsRejected()
		{
			Assert.False(FormulaUtil.TryParseAndCompute("1+*2", out string result));
			Assert.Equal("", result);
			Assert.False(FormulaUtil.IsValidExpression("(a+"));
		}

		[Fact]
		public void VariablesThatReferToEachOtherAreRejected()
		{
			// a needs b and b needs a, so neither can be evaluated.
			var vars = new Hashtable { { "a", "[b]+1" }, { "b", "[a]*2" } };
			Assert.False(FormulaUtil.TryParseAndCompute("[a]-1", out string result, vars));
			Assert.Equal("", result);
		}
	}
}
