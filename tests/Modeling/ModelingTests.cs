/*
 * Exercises the modeling layer with transient model and resource managers. It covers importing and
 * updating a model, running an operator through its pins, reading back a serialized pin, writing
 * and reading resource blocks, and formatting a resource dump. NoteModel and DoubleOperator are
 * the smallest model and operator these tests need.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DravoNia.Modeling;
using Xunit;

namespace ValbeVio.Tests.Modeling
{
    /// <summary>
    /// A model with no members of its own, registered under the model name Note.
    /// </summary>
    [Serializable, Model(Name = "Note")]
    public class NoteModel : ModelBase { }

    /// <summary>Doubles its input; one input pin at position 0, the result on the return pin (-1).</summary>
    [Serializable]
    public class DoubleOperator : OperatorBase
    {
        /// <summary>
        /// Each instance gets a new ID. Input pin 0 takes an int, and the return pin -1 receives
        /// the result.
        /// </summary>
        public DoubleOperator()
        {
            id = Guid.NewGuid();
            AddInput("x", typeof(int), 0);
            AddOutput("result", typeof(int), -1);
        }

        public override void Invoke(IDictionary operands, IModelManager manager)
        {
            // Operands are keyed by pin objects: the value under input pin 0 is doubled and stored
            // under the return pin, and a non-int operand makes the cast throw.
            operands[GetOutput(-1)] = 2 * (int)operands[GetInput(0)];
        }
    }

    public class ModelingTests
    {
        [Fact]
        public void ManagerTracksImportAndUpdateOfAModel()
        {
            using (var mm = new TransientModelManager(new TransientResourceManager()))
            {
                var m = new NoteModel();
                var changed = new List<string>();
                var updated = new List<IModel>();
                // Both handlers are hooked before import, so every notification from here on is
                // recorded.
                m.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                mm.ObjectsUpdated += (s, e) => updated.AddRange(e.Objects);

                mm.Import(m);
                Assert.True(mm.Contains(m));
                Assert.Same(mm, m.Owner);
                Assert.NotEqual(Guid.Empty, m.ID);

                m.Name = "renamed";
                mm.Update(m);
                // The rename raises exactly one PropertyChanged, with NameKey, and Update reports
                // the model once through ObjectsUpdated.
                Assert.Equal(new[] { ModelBase.NameKey }, changed);
                Assert.Equal(new IModel[] { m }, updated);
            }
        }

        [Fact]
        public void OperatorRunsThroughItsPins()
        {
            using (var mm = new TransientModelManager(new TransientResourceManager()))
            {
                // 21 is bound to input pin 0 by its position in the array, and Invoke returns the
                // value left on the return pin, 2 × 21 = 42.
                Assert.Equal(42, mm.Invoke(new DoubleOperator(), new object[] { 21 }));
            }
        }

        [Fact]
        public void APinReadBackFromAStreamStillKnowsItsType()
        {
            var stream = new System.IO.MemoryStream();
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // Only the pin is serialized, not its operator; its type must survive the round trip
            // as typeof(int), with the short name Int32.
            formatter.Serialize(stream, new DoubleOperator().GetInput(0));
            stream.Position = 0;
            var pin = (OperatorPin)formatter.Deserialize(stream);
            Assert.Equal(typeof(int), pin.Type);
            Assert.Equal("Int32", pin.TypeName);
        }

        [Fact]
        public void ResourceBlocksAreWrittenAndReadBack()
        {
            using (var rm = new TransientResourceManager())
            {
                // A handle of 3 blocks; block 1 is never written and reads back as null.
                Resource r = rm.CreateHandle(3);
                r.Write(0, new byte[] { 1, 2 });
                r.Write(2, "two");
                Assert.Equal(new byte[] { 1, 2 }, (byte[])r.Read(0));
                Assert.Null(r.Read(1));
                // Reading through the manager by the handle's ID gives an array, here holding
                // block 2's string.
                Assert.Equal(new object[] { "two" }, rm.Read(r.ID, 2, 1));
                rm.Delete(r);
                // Once the resource is deleted, a read by its old ID gives null instead of the
                // written bytes.
                Assert.Null(rm.Read(r.ID, 0));
            }
        }

        [Fact]
        public void ResourceDumpHasOneEntryPerLine()
        {
            // Each tuple is one entry made of a name, two ints and a long. The dump is split on
            // Environment.NewLine, so two entries give exactly two lines with no empty trailing
            // one, and the second line starts with the 1-based index 2 and the name b.
            string[] lines = Resource.FormatRMDump(new[] { Tuple.Create("a", 5, 5, 10L), Tuple.Create("b", 8, 5, 20L) })
                .Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("  2. b:   5/  8 blocks", lines[1]);
        }
    }
}
