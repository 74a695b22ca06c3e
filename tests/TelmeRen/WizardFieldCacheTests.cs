/*
 * Checks the wizard's per-step cache of field lists: caching again at an earlier step replaces
 * that step, drops every later step and passes each dropped list to the release callback, while
 * step 0 keeps the original.
 */
using System.Collections.Generic;
using DravoNia.Imaging;
using ValbeVio.TelmeRen.DataModels;
using Xunit;

namespace ValbeVio.Tests.TelmeRen
{
    /// <summary>The wizard's undo states of the images it works on.</summary>
    public class WizardFieldCacheTests
    {
        static FieldList Images(string name) => new FieldList(new Field { Name = name });

        [Fact]
        public void CachingAtAnEarlierStateDropsAndReleasesTheLaterOnes()
        {
            var released = new List<FieldList>();
            // The copy delegate builds a new list over the same fields, and released.Add records
            // each list the cache lets go of, so the test can check and count them.
            var cache = new WizardFieldCache(Images("original"), (list, range) => new FieldList(list.Fields), released.Add);
            cache.CacheFieldList(Images("step 1"), 1);
            cache.CacheFieldList(Images("step 2"), 2);
            FieldList step1 = cache.GetFieldList(1);

            // Caching at state 1 while state 2 exists; of the two releases expected afterwards,
            // one must be the previous step 1 list.
            cache.CacheFieldList(Images("step 1 again"), 1);

            Assert.Equal(1, cache.CurrentState);
            Assert.Equal("step 1 again", cache.CurrentFieldList.Fields[0].Name);
            Assert.Equal("original", cache.GetFieldList(0).Fields[0].Name);
            Assert.Contains(step1, released);
            Assert.Equal(2, released.Count);
        }
    }
}
