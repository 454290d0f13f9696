/*
 * A part with an empty name and null Values on one side, against no part on the other, must count
 * as no change and report no change texts.
 */
using NorsaVex.Compass.Setup.DataModel;
using Xunit;

namespace NorsaVex.Compass.Setup.Tests
{
    public class ReflectChangesTests
    {
        public class Part
        {
            public int[] Values { get; set; }
            public string Name { get; set; }
        }

        public class Holder
        {
            public Part Part { get; set; }
        }

        [Fact]
        public void AnEmptyPartAddedIsNoChange()
        {
            var compare = new ReflectChanges(new Holder { Part = new Part { Name = string.Empty } }, new Holder());

            Assert.False(compare.HasChanged(out string[] changes, "server"));
            Assert.Empty(changes);
        }
    }
}
