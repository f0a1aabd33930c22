/*
 * Turns a zero-based Roslyn LinePosition into a 1-based SourcePosition.
 */
using Microsoft.CodeAnalysis.Text;
using APIUpdater.Framework.Core.Replacements;

namespace CSharpUpdater.Extensions
{
    static class LinePositionExtensions
    {
        /// <summary>
        /// Adds one to the line only, so an exclusive end column becomes the 1-based column of the
        /// last character.
        /// </summary>
        public static SourcePosition AsSourcePositionOffsetedByOne(this LinePosition linePosition)
        {
            return new SourcePosition(linePosition.Line + 1, linePosition.Character);
        }
 
        public static SourcePosition AsSourcePosition(this LinePosition linePosition)
        {
            return new SourcePosition(linePosition.Line + 1, linePosition.Character + 1);
        }
    }
}
