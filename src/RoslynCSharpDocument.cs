/*
 * Wraps a fixed text and maps 1-based line and column pairs to character offsets by scanning from
 * the start.
 */
using System;
using APIUpdater.Framework.Core.Replacements;

namespace CSharpUpdater
{
    internal class RoslynCSharpDocument : Document
    {
        private readonly string _text;
        
        public RoslynCSharpDocument(string text) { _text = text; }
        public override string Text { get { return _text; } }
        public override int GetOffset(int line, int column)
        {
            return ConvertPositionFormat(1, 1, 0, (l, c, d, _) => l == line && c == column, (l, c, offset) => offset );
        }

        private T ConvertPositionFormat<T>(int line, int column, int offset, Func<int,int,int,char,bool> check, Func<int, int, int, T> returnFactory)
        {
            var startLine = line;
            var startColumn = column;
            while (offset < _text.Length)
            {
                var c = _text[offset];
                if (check(line, column, offset, c)) return returnFactory(line, column, offset);

                offset++;

                // A lone '\n' or '\r' starts a new line; in "\r\n" the '\r' counts as a column and
                // the '\n' ends the line.
                if (c == '\n' || c == '\r' && offset < _text.Length && _text[offset] != '\n')
                {
                    line++;
                    column = 1;
                }
                else
                    column++;
            }

            return returnFactory(startLine, startColumn, 0);
        }
    }
}
