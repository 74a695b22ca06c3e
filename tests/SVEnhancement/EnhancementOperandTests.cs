using System;
using System.Collections;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;
using DravoNia.Modeling;
using FENDEVO;
using ValbeVio.SVEnhancement;
using ValbeVio.SVEnhancement.Deconvolution;
using Xunit;

namespace ValbeVio.Tests.SVEnhancement
{
    /// <summary>
    /// An enhancement step as a recipe runs it: the step's stored parameters resolved by the module
    /// into the operands of one frame of a field, then the operator invoked on them.
    /// </summary>
    public class EnhancementOperandTests
    {
        // FendevoProcessor "Add" (constant): Add(Image input, int c, ref Image output, ArithmeticScheme scheme)
        const string AddConstantId = "b0a5f461-43b1-11db-bf3f-001111211d25";

        static Field MakeField(params byte[] pixels)
        {
            var f = new Field();
            var chan = new Image(f, pixels.Length, 1, 1, 1, 8) { Name = "C0", ID = Guid.NewGuid() };
            chan.SetPixels(0, 0, pixels);
            f.AddChannel(chan);
            return f;
        }

        static FendevoOp AddStep(object constant, int inputChannel, int outputChannel)
        {
            IOperator op = RemotingProxyOperator.ExtractOp(new Guid(AddConstantId), typeof(FendevoProcessor));
            var step = new FendevoOp(op);
            step.SetParameter(op.GetInput(0), new FendevoImageOperand { ChannelIndex = inputChannel });
            step.SetParameter(op.GetInput(1), constant);
            step.SetParameter(op.GetInput(2), new FendevoImageOperand { ChannelIndex = outputChannel });
            step.SetParameter(op.GetInput(3), ArithmeticScheme.Clip);
            return step;
        }

        [Fact]
        public void StepWritesItsNewOutputChannel()
        {
            Field field = MakeField(10, 20, 250);
            FendevoOp step = AddStep(10, 0, 1);
            var operands = new Hashtable();

            Assert.True(ValbeVio.SVEnhancement.SVEnhancement.ResolveOpOperands(field, null, step, operands, 0, 0, new Hashtable()));
            step.op.Invoke(operands);

            Assert.Equal(2, field.Channels.Count);
            Assert.Equal(new byte[] { 20, 30, 255 }, ((Image)field.Channels[1]).GetPixels(0, 0));
        }

        [Fact]
        public void VariableParameterIsComputedFromTheVariables()
        {
            Field field = MakeField(1, 2, 3);
            FendevoOp step = AddStep("[k] * 2", 0, 0);
            var operands = new Hashtable();

            Assert.True(ValbeVio.SVEnhancement.SVEnhancement.ResolveOpOperands(field, null, step, operands, 0, 0, new Hashtable { { "k", "4" } }));
            Assert.Equal(8, operands[step.op.GetInput(1)]);
        }

        [Fact]
        public void MissingInputChannelOrVariableFailsTheFrame()
        {
            Field field = MakeField(1, 2, 3);
            Assert.False(ValbeVio.SVEnhancement.SVEnhancement.ResolveOpOperands(field, null, AddStep(1, 3, 0), new Hashtable(), 0, 0, new Hashtable()));
            Assert.False(ValbeVio.SVEnhancement.SVEnhancement.ResolveOpOperands(field, null, AddStep("[missing]", 0, 0), new Hashtable(), 0, 0, new Hashtable()));
        }

        [Fact]
        public void ConstraintEquationUsesTheImage()
        {
            IOperator op = RemotingProxyOperator.ExtractOp(new Guid(AddConstantId), typeof(FendevoProcessor));
            OperatorPin pin = op.GetInput(1);
            pin.MaxValueEquation = ".10 * 0:Area";
            pin.MinValueEquation = "2:Width";
            pin.MinValue = -1;
            Field field = MakeField(new byte[40]);

            InputAttribute attr = ValbeVio.SVEnhancement.SVEnhancement.ParseParameterConstraints(op, pin, field.ChannelsAndMasks);

            Assert.Equal(4, attr.MaxValue, 6);
            Assert.Equal(-1, attr.MinValue);   // no image 2: the pin's own value stays
        }
    }
}
