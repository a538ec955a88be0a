/*
 * Checks that a SubArray over elements 1 and 2 rejects index 2 for reads and writes, although the
 * underlying array holds that element, and leaves the array unchanged.
 */
using System;
using Xunit;

namespace Sollaza.Controls.Tests
{
    public class SubArrayTests
    {
        [Fact]
        public void IndexerKeepsToTheSlice()
        {
            int[] array = { 1, 2, 3, 4 };
            var slice = new SubArray<int>(array, 1, 2);
            Assert.Throws<IndexOutOfRangeException>(() => slice[2]);
            Assert.Throws<IndexOutOfRangeException>(() => slice[2] = 0);
            Assert.Equal(new[] { 1, 2, 3, 4 }, array);
        }
    }
}
