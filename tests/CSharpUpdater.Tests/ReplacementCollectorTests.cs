/*
 * Checks how ReplacementCollector combines recorded edits when applied to one small document:
 * ranges are given by line and column, edits at the same position keep their recording order,
 * moves differ by whether their range includes its end, and a containing edit overrides the ones
 * inside it.
 */
using APIUpdater.Framework.Core.Replacements;
using Xunit;

namespace CSharpUpdater.Tests
{
    public class ReplacementCollectorTests
    {
        const string Text = "abcdefghij\nklm";

        static string Apply(ReplacementCollector collector)
        {
            // Applies every recorded edit to a fresh document built from Text and returns the
            // resulting text.
            return collector.ApplyOn(new RoslynCSharpDocument(Text), null);
        }

        [Fact]
        public void ReplaceAndRemoveTakeStartAndEndBothIncluded()
        {
            var collector = new ReplacementCollector();
            collector.Replace(new SourceRange(1, 2, 1, 3), "X");
            collector.Remove(new SourceRange(1, 5, 1, 6));
            collector.Replace(new SourceRange(2, 2, 2, 2), "Y");

            Assert.Equal("aXdghij\nkYm", Apply(collector));
        }

        [Fact]
        public void TextsAtOnePositionKeepTheOrderTheyWereRecordedIn()
        {
            var collector = new ReplacementCollector();
            collector.Insert(new SourcePosition(1, 3), "1");
            // The moved f lands between the two inserts at column 3, giving ab1f2c.
            collector.Move(new SourceRange(1, 6, 1, 6), new SourcePosition(1, 3));
            collector.Insert(new SourcePosition(1, 3), "2");

            Assert.Equal("ab1f2cdeghij\nklm", Apply(collector));
        }

        [Fact]
        public void InclusiveMoveLeavesTheInsertsOnItsEdges()
        {
            var collector = new ReplacementCollector();
            // The moved bc goes before h; the inserts at columns 2 and 4 stay where the range was,
            // and only the insert at column 3 travels with the text.
            collector.Move(new SourceRange(1, 2, 1, 3), new SourcePosition(1, 8));
            collector.Insert(new SourcePosition(1, 2), "<");
            collector.Insert(new SourcePosition(1, 3), "|");
            collector.Insert(new SourcePosition(1, 4), ">");

            Assert.Equal("a<>defgb|chij\nklm", Apply(collector));
        }

        [Fact]
        public void ExclusiveMoveTakesTheInsertsAtStartAndEndAlong()
        {
            var collector = new ReplacementCollector();
            // With the end excluded, columns 2 to 4 move only bc, and the inserts at the start and
            // at column 4 travel with it.
            collector.Move(new SourceRange(1, 2, 1, 4), new SourcePosition(1, 8)).InclusiveRange = false;
            collector.Insert(new SourcePosition(1, 2), "<");
            collector.Insert(new SourcePosition(1, 3), "|");
            collector.Insert(new SourcePosition(1, 4), ">");

            Assert.Equal("adefg<b|c>hij\nklm", Apply(collector));
        }

        [Fact]
        public void ContainingEditWinsAndOverlappingRemovesMerge()
        {
            var collector = new ReplacementCollector();
            // The wider replace of bcde drops both the inner replace and the insert at column 4,
            // and the removes of gh and hi merge into one removal of ghi, leaving aYfj.
            collector.Replace(new SourceRange(1, 3, 1, 4), "X");
            collector.Replace(new SourceRange(1, 2, 1, 5), "Y");
            collector.Insert(new SourcePosition(1, 4), "!");
            collector.Remove(new SourceRange(1, 7, 1, 8));
            collector.Remove(new SourceRange(1, 8, 1, 9));

            Assert.Equal("aYfj\nklm", Apply(collector));
        }
    }
}
