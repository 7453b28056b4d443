/*
 * Checks the clone helpers and the instance factories. IOctData values are deep-copied into new
 * instances, and nulls and non-IOctData values come back unchanged. The factories give a fresh
 * instance on each call or the type's default.
 */
using System.Collections.Generic;
using Xunit;

namespace RENVOTIX.Tests
{
    public class COctCloneHelperTests
    {
        [Fact]
        public void DeepCopiesOctDataAndReturnsOtherValuesAsTheyAre()
        {
            var items = new List<CItem> { new CItem(1, "a"), null, new CItem(2, "b") };

            var copy = (List<CItem>)COctCloneHelper.CloneCollection(items);
            var target = new List<CItem> { new CItem(9, "old") };
            // The target starts with one old item but ends with the same three entries as the
            // source, so its old content is replaced.
            COctCloneHelper.CloneToCollection(items, target);

            foreach (var result in new[] { copy, target })
            {
                Assert.Equal(3, result.Count);
                Assert.Null(result[1]);
                Assert.NotSame(items[0], result[0]);
                Assert.Equal((1, "a"), (result[0].Id, result[0].Name));
                Assert.Equal((2, "b"), (result[2].Id, result[2].Name));
            }

            var pair = COctCloneHelper.CloneKeyValue(new KeyValuePair<string, CItem>("k", items[0]));
            Assert.Equal("k", pair.Key);
            Assert.NotSame(items[0], pair.Value);
            Assert.Equal(1, pair.Value.Id);

            // In a list of objects only the CItem element is copied; the string stays the very
            // same reference.
            var objects = new List<object> { items[0], "s" };
            var objectCopy = (List<object>)COctCloneHelper.CloneCollection(objects);
            Assert.NotSame(items[0], objectCopy[0]);
            Assert.Equal(1, ((CItem)objectCopy[0]).Id);
            Assert.Same(objects[1], objectCopy[1]);

            var into = new CItem();
            COctCloneHelper.CloneToOct(items[2], into);
            Assert.Equal((2, "b"), (into.Id, into.Name));

            var list = new List<int> { 1 };
            // A list of ints is not IOctData, so CloneCommon hands back the same object.
            Assert.Same(list, COctCloneHelper.CloneCommon(list));
            Assert.Null(COctCloneHelper.CloneOct<CItem>(null));
            Assert.Null(COctCloneHelper.CloneCollection<CItem>(null));
        }

        [Fact]
        public void FactoriesGiveNewInstancesOrDefaults()
        {
            // String yields null and int yields 0, while CItem gets a new object on each call.
            Assert.Null(CNewOctDataHelper<string>.New());
            Assert.Equal(0, CNewOctDataHelper<int>.GetNewMethod()());
            var first = CNewOctDataHelper<CItem>.New();
            Assert.NotNull(first);
            Assert.NotSame(first, CNewOctDataHelper<CItem>.New());
            Assert.NotNull(CDataOctMarshal<CItem>.New());
            Assert.Empty(CCollectionOctMarshal<List<int>, int>.New());
        }
    }
}
