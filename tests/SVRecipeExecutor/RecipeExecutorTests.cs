using System.Security.Cryptography;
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
        public void StoredValuesDecryptToWhatWasEncrypted()
        {
            byte[] stored = StringEncryption.EncryptString("2026-12-13;5");
            Assert.NotEqual(System.Text.Encoding.ASCII.GetBytes("2026-12-13;5"), stored);
            Assert.Equal("2026-12-13;5", StringEncryption.DecryptString(stored));
        }

        [Fact]
        public void AStoredValueCutShortDoesNotDecrypt()
        {
            byte[] stored = StringEncryption.EncryptString("2026-12-13;5");
            Assert.ThrowsAny<CryptographicException>(() => StringEncryption.DecryptString(new byte[] { stored[0], stored[1], stored[2] }));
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
