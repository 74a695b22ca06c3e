using System;
using System.Collections.Generic;
using System.IO;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using PluginInterface_m;
using ValbeVio.MainGUI;
using ValbeVio.SVEnhancement;
using ValbeVio.SVEnhancement.ExternalFunctions;
using ValbeVio.SVEnhancement.ExternalFunctions.Operators;
using ValbeVio.SVEnhancement.Recipes;
using Xunit;

namespace ValbeVio.Tests.SVEnhancement
{
    /// <summary>User functions read from FID files by ExternalFunctionIO.</summary>
    public class UserFunctionTests
    {
        /// <summary>
        /// An area measurement written to a FID file, its DLL in the user plug-in folder (the PluginInterface_m
        /// stand-in finds a plug-in when its DLL file exists): reading the FIDs and extracting the operators
        /// gives the measurement the Area degree hint.
        /// </summary>
        [Fact]
        public void MeasurementUnitOfAFidReachesTheDegreeHint()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fid" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            GlobalInfo.UserPluginDLLPath = dir;
            File.WriteAllBytes(Path.Combine(dir, "UF.dll"), new byte[1]);
            var written = new ExternalUserFunction { Name = "UF Area Ratio", DLLName = "UF",
                FIDType = UserFIDFunctionType.Function_Determine_Area_Ratio, MeasurementType = DegreeCombo.Area };
            JsonUtil.serializeToJSON(new List<ExternalUserFunction> { written }, Path.Combine(dir, "area.FID"));

            var io = new ExternalFunctionIO();
            Assert.True(io.LoadFIDS(dir));
            io.ExtractOps();
            Assert.Equal(DegreeCombo.Area, DataManager.GetDegreeHint("UF Area Ratio"));
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A recipe holding a user function step, whose steps were read before it is restored from a
        /// saved copy (as the recipe view model's SaveState and RevertState do), still shows its step.
        /// </summary>
        [Fact]
        public void RestoredRecipeStillShowsItsUserFunctionStep()
        {
            var recipe = new EnhancementRecipe();
            recipe.AddOp(new FendevoOp(new UserFunctionOperator(new ExternalUserFunction { Name = "UF Smooth" })));
            var saved = (EnhancementRecipe)recipe.Clone();
            Assert.Single(recipe.OpsSequence);

            recipe.CopyFrom(saved);
            Assert.Single(recipe.OpsSequence);
        }

        /// <summary>An operation's export lines after its name and count, with the count it writes.</summary>
        static void AssertCountMatchesLines(FendevoOp op)
        {
            string[] lines = op.ToExportString(null).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal((lines.Length - 2).ToString(), lines[1].Split('\t')[0]);
        }

        /// <summary>A user function whose image input is not chosen exports an empty line for it, counted with the others.</summary>
        [Fact]
        public void ExportCountsTheLineOfAnEmptyInput()
        {
            var uf = new UserFunctionOperator(new ExternalUserFunction { Name = "UF Mix", Inputs = new Dictionary<string, List<object>> {
                { "image", new List<object> { "in" } }, { "int", new List<object> { "k" } } } });
            var op = new FendevoOp(uf);
            op.SetParameter((OperatorPin)uf.Inputs[0], null);
            AssertCountMatchesLines(op);
        }

        /// <summary>A user function with a double input exports a line of its own for it, ahead of the next input's line.</summary>
        [Fact]
        public void ExportWritesAnUnrecognizedInputOnItsOwnLine()
        {
            var uf = new UserFunctionOperator(new ExternalUserFunction { Name = "UF Blur", Inputs = new Dictionary<string, List<object>> {
                { "double", new List<object> { "sigma" } }, { "int", new List<object> { "k" } } } });
            AssertCountMatchesLines(new FendevoOp(uf));
        }
    }
}
