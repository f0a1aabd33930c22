/*
 * Converts Roslyn locations, which count lines and columns from zero, into SourcePosition and
 * SourceRange values that count from one, plus a path-and-position text for messages.
 */
using Microsoft.CodeAnalysis;
using APIUpdater.Framework.Core.Replacements;

namespace CSharpUpdater.Extensions
{
    static class ExpressionSyntaxExtensions
    {
        /// <summary>
        /// The start gets one added to line and column, while the end column is kept, so Roslyn's
        /// exclusive end becomes the 1-based column of the last character: a node over zero-based
        /// characters 4 to 6 of the first line gives start (1,5) and end (1,7).
        /// </summary>
        public static SourceRange AsSourceRange(this SyntaxNode expression)
        {
            var location = expression.GetLocation().GetLineSpan();
            var sp = new SourcePosition(location.StartLinePosition.Line + 1, location.StartLinePosition.Character + 1);
            var ep = new SourcePosition(location.EndLinePosition.Line + 1, location.EndLinePosition.Character);
            return new SourceRange(sp, ep);
        }
        
        public static SourcePosition AsSourcePosition(this SyntaxNode expression)
        {
            var location = expression.GetLocation().GetLineSpan();
            return new SourcePosition(location.StartLinePosition.Line + 1, location.StartLinePosition.Character + 1);
        }

        public static SourceRange AsSourceRange(this SyntaxToken token)
        {
            var location = token.GetLocation().GetLineSpan();
            var sp = new SourcePosition(location.StartLinePosition.Line + 1, location.StartLinePosition.Character + 1);
            var ep = new SourcePosition(location.EndLinePosition.Line + 1, location.EndLinePosition.Character);
            return new SourceRange(sp, ep);
        }
        
        public static SourceRange AsSourceRange(this FileLinePositionSpan lineSpan)
        {
            var sp = new SourcePosition(lineSpan.StartLinePosition.Line + 1, lineSpan.StartLinePosition.Character + 1);
            var ep = new SourcePosition(lineSpan.EndLinePosition.Line + 1, lineSpan.EndLinePosition.Character);
            return new SourceRange(sp, ep);
        }

        /// <summary>
        /// Formats the path followed by the 1-based start, such as "A.cs (3,9)".
        /// </summary>
        public static string PathAndLocation(this SyntaxNode node)
        {
            var location = node.GetLocation().GetLineSpan();
            return $"{location.Path} ({location.StartLinePosition.Line + 1},{location.StartLinePosition.Character + 1})";
        }
    }
}
