/*
 * Exercises the SQLite resource manager on a fresh database file per test, which Dispose deletes.
 * A resource is a handle with a fixed number of logical blocks, each holding an object. The tests
 * cover writing and reading blocks across reopening, shifting, remapping and defragmenting,
 * deleting a shifted block, and the nulls returned for unknown handles and unwritten blocks.
 */
using System;
using System.IO;
using DravoNia.Modeling;
using DravoNia.Modeling.Storage.SQLite;
using Xunit;

namespace ValbeVio.Tests.Storage
{
    public class SQLiteResourceManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates the class anew for every test, so each test gets its own file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "rm-" + Guid.NewGuid() + ".db");

        public void Dispose() { File.Delete(path); }

        [Fact]
        public void BlocksAreWrittenReadAndFoundAgainAfterReopening()
        {
            Guid id;
            using (var rm = new SQLiteResourceManager(path))
            {
                id = rm.CreateHandle(3).ID;
                rm.Write(id, 0, new byte[] { 7, 8 });
                rm.Write(id, 1, "one");
                Assert.Equal("one", rm.Read(id, 1));
            }
            using (var rm = new SQLiteResourceManager(path))
            {
                Resource r = rm.GetHandle(id);
                Assert.Equal(3, r.BlockCount);
                Assert.Equal(new object[] { new byte[] { 7, 8 }, "one" }, rm.Read(id, 0, 2));
            }
        }

        [Fact]
        public void ShiftMapAndDefragMoveTheLogicalBlocks()
        {
            using (var rm = new SQLiteResourceManager(path))
            {
                Guid id = rm.CreateHandle(3).ID;
                rm.Write(id, 0, "a");
                rm.Write(id, 1, "b");

                // As the assert shows, the two written blocks move up one place to 1 and 2, and
                // block 0 reads as null.
                rm.Shift(id, 0, 2, 1);
                Assert.Equal(new object[] { null, "a", "b" }, rm.Read(id, 0, 3));

                // Mapping [2, 1] makes logical blocks 0 and 1 read what sat at 2 and 1, that is b
                // then a. Defrag must keep that order.
                rm.Map(id, new[] { 2, 1 });
                rm.Defrag();
                Assert.Equal(new object[] { "b", "a" }, rm.Read(id, 0, 2));
            }
        }

        [Fact]
        public void DeletingAShiftedBlockRemovesThatBlockAndKeepsTheOthers()
        {
            using (var rm = new SQLiteResourceManager(path))
            {
                Guid id = rm.CreateHandle(3).ID;
                rm.Write(id, 0, "a");
                rm.Write(id, 1, "b");
                rm.Shift(id, 0, 2, 1);

                // Logical block 1 holds a after the shift, so only b at block 2 survives.
                rm.Delete(id, 1);
                Assert.Equal(new object[] { null, null, "b" }, rm.Read(id, 0, 3));
            }
        }

        [Fact]
        public void MissingHandleAndShortReadGiveNulls()
        {
            using (var rm = new SQLiteResourceManager(path))
            {
                Assert.Null(rm.GetHandle(Guid.NewGuid()));
                Assert.Null(rm.Read(Guid.NewGuid(), 0, 2));

                Guid id = rm.CreateHandle(1).ID;
                rm.Write(id, 0, "only");
                Assert.Equal(new object[] { "only", null }, rm.Read(id, 0, 2));
                Assert.Throws<ArgumentOutOfRangeException>(() => rm.Read(id, -1));
            }
        }
    }
}
