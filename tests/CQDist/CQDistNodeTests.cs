using System;
using System.Threading;
using CQDistWrapper;
using Xunit;

namespace ValbeVio.Tests.CQDist
{
    public class CQDistNodeTests
    {
        static string Register(CQDistNode node, CQDistPostHandler post, CQDistChanHandler chan)
        {
            string name = "test-" + Guid.NewGuid().ToString("N");
            node.Register(name, post, id => new Experiment(), chan, (e, i, p) => new MaskData(e), (e, i) => new TagData(e, i));
            return name;
        }

        [Fact]
        public void PostedCodeReachesTheOtherNodesPostCallback()
        {
            int received = 0;
            var done = new ManualResetEvent(false);
            string target = Register(new CQDistNode(), id => { received = id; done.Set(); }, (e, p) => new ChanData(e, p));

            new CQDistNode().Post(target, (int)CQIDCode.CQID_RecipeQuery);

            Assert.True(done.WaitOne(5000));
            Assert.Equal((int)CQIDCode.CQID_RecipeQuery, received);
        }

        [Fact]
        public void RequestReturnsTheOtherNodesDataAndItsErrors()
        {
            string target = Register(new CQDistNode(), id => { }, (e, p) =>
            {
                if (p.C > 0) throw new CQDistException(CQDistError.BAD_ARGUMENTS, "Channel index invalid");
                return new ChanData(e, p, new byte[] { 1, 2, (byte)p.Z });
            });
            var asker = new CQDistNode();

            var data = new ChanData(7, new YZTCM(0, 5, 0, 0, 0));
            asker.Request(target, ref data);
            Assert.Equal(new byte[] { 1, 2, 5 }, data.Data);

            data.Pos.C = 1;
            var ex = Assert.Throws<CQDistException>(() => asker.Request(target, ref data));
            Assert.Equal(CQDistError.BAD_ARGUMENTS, ex.Error);
        }
    }
}
