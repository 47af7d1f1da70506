/*
 * Tests the Ixretec.SystemCore collections and pools: the order and lookups of several containers,
 * the wrap-around of ArrayDeque, TreeNode generation numbers, and the reuse of released objects.
 * Each test builds its own instances. Only the pool test reads shared state, the global acquire
 * counter of ReleasePoolStats, and it compares that counter before and after one acquire.
 */
using System.Collections.Generic;
using System.Linq;
using Ixretec.SystemCore;
using Xunit;

namespace SystemCoreTests
{
    public class CollectionTests
    {
        /// <summary>
        /// The values are declared out of numeric order (WOOD 0, STONE 1, FOOD 2), so the SetList
        /// assertion shows that items are ordered by value, not by insertion order. The duplicate
        /// WOOD is kept once.
        /// </summary>
        enum Yield { FOOD = 2, WOOD = 0, STONE = 1 }

        [Fact]
        public void CollectionsKeepTheirOrderAndLookups()
        {
            var deque = new ArrayDeque<int>(new[] { 1, 2, 3 });
            deque.AddFront(0);
            deque.AddBack(4);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, deque.ToArray());
            Assert.Equal(4, deque.RemoveBack());
            Assert.Equal(0, deque.RemoveFront());
            // After 4 and 0 are removed, the deque holds 1, 2, 3, so the value 2 sits at index 1.
            Assert.Equal(1, deque.IndexOf(2));

            var set = new SetList<Yield> { Yield.FOOD, Yield.WOOD, Yield.STONE, Yield.WOOD };
            Assert.Equal(new[] { Yield.WOOD, Yield.STONE, Yield.FOOD }, set.ToArray());

            var dict = new DictionaryList<int, string> { { 20, "b" }, { 10, "a" } };
            // Keys come back sorted whatever order they were added in.
            Assert.Equal(new[] { 10, 20 }, dict.Keys.ToArray());
            // 15 lies between the keys 10 and 20, and the lookup gives the value stored at 10.
            Assert.Equal("a", dict.GetLowerBoundValue(15));

            var sparse = new SparseList2D<int, int, int>(-1);
            sparse[2, 3] = 5;
            Assert.Equal(5, sparse[2, 3]);
            // Cells never set return the default given to the constructor, here -1, and [3, 2] is
            // a different cell from [2, 3].
            Assert.Equal(-1, sparse[3, 2]);
            Assert.Equal(5, sparse.Sum(2));

            var queue = new PriorityQueue<string>();
            queue.Enqueue("late", 9);
            queue.Enqueue("early", 1);
            // The lower priority number comes out first, whatever the order of enqueueing.
            Assert.Equal("early", queue.Dequeue());

            var sets = new DisjointSet<int>();
            sets.Join(1, 2);
            sets.Join(3, 2);
            // 1 and 3 were each joined to 2, so they share a representative, while 4 was never
            // joined and stays apart.
            Assert.Equal(sets[3], sets[1]);
            Assert.NotEqual(sets[4], sets[1]);

            var buffer = new Buffer2D<int>(4, 3, 7);
            buffer.Set(1, 2, 9);
            // Flat row-major index with width 4: (1, 2) maps to 2 * 4 + 1 = 9.
            Assert.Equal(9, buffer.Get(9));

            var mask = new BitMaskMulti(64);
            mask.SetBit(40, true);
            Assert.True(mask.GetBit(40));
            // Bit 40 is bit 8 of the second raw word (40 = 32 + 8), so that word equals 1 << 8 =
            // 256.
            Assert.Equal(1 << 8, mask.GetRaw()[1]);

            Assert.Equal(Triple.Create(1, "a", 2.0f), Triple.Create(1, "a", 2.0f));
        }

        [Fact]
        public void ArrayDequeWrapsAroundItsBuffer()
        {
            // Capacity 10. After 8 items are added and 6 removed, the front is at slot 6. Adding 8
            // to 13 fills slots 8 and 9, then wraps around to slots 0 to 3.
            var deque = new ArrayDeque<int>(10);
            for (int i = 0; i < 8; i++) deque.AddBack(i);
            for (int i = 0; i < 6; i++) deque.RemoveFront();
            for (int i = 8; i < 14; i++) deque.AddBack(i);
            Assert.Equal(Enumerable.Range(6, 8), deque.ToArray());
            // IndexOf counts from the logical front (6), not from a buffer slot, so 11 is at index
            // 5.
            Assert.Equal(5, deque.IndexOf(11));
            deque.RemoveAt(2);
            Assert.Equal(new[] { 6, 7, 9, 10, 11, 12, 13 }, deque.ToArray());
            deque.Clear();
            Assert.Throws<System.InvalidOperationException>(() => deque.PeekFront());
        }

        [Fact]
        public void TreeNodeGenerationsFollowTheLongestParentChain()
        {
            var a = new TreeNode<string>("A");
            var b = new TreeNode<string>("B");
            var c = new TreeNode<string>("C");
            var d = new TreeNode<string>("D");
            var e = new TreeNode<string>("E");
            // Links are added in both directions, because the generation walk and the ancestor and
            // descendant checks use them.
            foreach (var (parent, child) in new[] { (a, c), (a, b), (b, c), (a, d), (d, e), (c, e) })
            {
                parent.AddChild(child);
                child.AddParent(parent);
            }
            TreeNode<string>.DoGenerations(new[] { a });
            // E is reached through D (1) after C (2) has its number, and still follows C.
            Assert.Equal(new[] { 0, 1, 2, 1, 3 }, new[] { a, b, c, d, e }.Select(x => x.Generation));
            // The ancestor and descendant checks match the node's value. Passing true to
            // IsDescendantOf also counts the node itself.
            Assert.True(a.IsAncestorOf("C"));
            Assert.False(c.IsDescendantOf("C"));
            Assert.True(c.IsDescendantOf("C", true));
        }

        [Fact]
        public void PoolsReuseReleasedItemsAndCountWhatIsOut()
        {
            List<int> first;
            using (var scope = CollectionCache.GetListScoped<int>())
            {
                first = scope.Value;
                first.Add(3);
            }
            // Leaving the scope hands the list back cleared, and the next scoped request returns
            // that same instance.
            Assert.Empty(first);
            using (var scope = CollectionCache.GetListScoped<int>())
                Assert.Same(first, scope.Value);

            var before = ReleasePoolStats.GlobalAcquireCount;
            var builder = CollectionCache.GetStringBuilder();
            builder.Append("old");
            // GlobalAcquireCount goes up by one for each builder taken from the cache.
            Assert.Equal(before + 1, ReleasePoolStats.GlobalAcquireCount);
            CollectionCache.ReleaseStringBuilder(ref builder);
            // Releasing through ref also sets the caller's variable to null. The next builder
            // taken from the cache starts empty, even though the released one held "old".
            Assert.Null(builder);
            Assert.Equal("", CollectionCache.GetStringBuilder().ToString());

            int allocated = 0;
            var pool = new SimplePool<List<int>>(constructor: () => { allocated++; return new List<int>(); }, onRelease: x => x.Clear());
            var list = pool.Acquire();
            list.Add(1);
            pool.Release(ref list);
            // onRelease cleared the list on release. The second Acquire reuses it, so the
            // constructor ran only once.
            Assert.Empty(pool.Acquire());
            Assert.Equal(1, allocated);
        }
    }
}
