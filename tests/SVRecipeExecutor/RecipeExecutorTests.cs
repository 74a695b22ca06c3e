/*
 * Checks the recipe executor's encrypted stored values and its window title. Encrypting a number
 * and decrypting it gives the number back, and a stored value cut short fails to decrypt. The
 * title is the application name when one is set and the recipe name otherwise.
 */
using CyriRex.SVRecipeExecutor;
using DravoNia.Recipe;
using ValbeVio.SVRecipeExecutor;
using Xunit;

namespace ValbeVio.Tests.SVRecipeExecutor
{
    /// <summary>The recipe executor's stored values and its window title.</summary>
    public class RecipeExecutorTests
    {
        [Fact]
        public void AStoredTrialLaunchCountReadsBack()
        {
            byte[] stored = StringEncryption.EncryptString("17");
            // The stored bytes must differ from the plain ASCII text, so the value is not kept
            // readable.
            Assert.NotEqual(System.Text.Encoding.ASCII.GetBytes("17"), stored);
            // the executor parses the decrypted text as it comes (padded with zero characters)
            Assert.Equal(17, int.Parse(StringEncryption.DecryptString(stored)));
        }

        [Fact]
        public void AStoredValueCutShortDoesNotDecrypt()
        {
            byte[] stored = StringEncryption.EncryptString("2026-12-13;5");
            // Three bytes is far shorter than the encrypted value, and decryption must throw
            // rather than return text.
            Assert.ThrowsAny<System.Exception>(() => StringEncryption.DecryptString(new byte[] { stored[0], stored[1], stored[2] }));
        }

        [Fact]
        public void TheTitleIsTheApplicationNameOrElseTheRecipeName()
        {
            var recipe = new RecipeList("Cell count");
            Assert.Equal("Cell count", SVRecipeExecutorUtility.GetMainText(recipe));
            recipe.ApplicationName = "Screening";
            Assert.Equal("Screening", SVRecipeExecutorUtility.GetMainText(recipe));
        }
    }
}
