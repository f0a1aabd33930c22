using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// Records edits and applies them on a document, every position meaning the original text.
    /// </summary>
    public abstract class UpdateCollectorBase<T> : IUpdateCollector<T>
    {
        protected abstract IList<SourceUpdate> UpdatesFor(T updateId);

        public SourceUpdate Replace(SourceRange range, string text)
        {
            return Record(new SourceUpdate(range, null, text));
        }

        public SourceUpdate Insert(SourcePosition position, string text)
        {
            return Record(new SourceUpdate(null, position, text));
        }

        public SourceUpdate Remove(SourceRange range)
        {
            return Replace(range, string.Empty);
        }

        public SourceUpdate Move(SourceRange range, SourcePosition destination)
        {
            return Record(new SourceUpdate(range, destination, null));
        }

        private SourceUpdate Record(SourceUpdate update)
        {
            UpdatesFor(default(T)).Add(update);
            return update;
        }

        /// <summary>
        /// Returns the document's text with the recorded edits applied. Texts written at one
        /// position keep the order in which they were recorded; a replace or remove inside another
        /// one is dropped, and so is an insert strictly inside a replaced range.
        /// </summary>
        public string ApplyOn(Document document, T updateId)
        {
            var text = document.Text;
            var edits = UpdatesFor(updateId).Select((update, order) => EditFor(update, order, document)).ToList();
            var moves = edits.Where(edit => edit.IsMove).ToList();
            var deletions = edits.Where(edit => edit.IsDeletion).ToList();
            deletions = deletions.Where(edit => !deletions.Any(other => other != edit && other.Contains(edit) && (!edit.Contains(other) || other.Order < edit.Order))).ToList();

            var deleted = new bool[text.Length];
            foreach (var deletion in deletions)
                for (var offset = deletion.Start; offset < deletion.End && offset < text.Length; offset++)
                    deleted[offset] = true;

            // Each written text belongs to the innermost move it travels with, or to none.
            var texts = edits.Where(edit => !edit.IsDeletion || deletions.Contains(edit))
                             .Where(edit => !deletions.Any(deletion => deletion != edit && deletion.Start < edit.At && edit.At < deletion.End))
                             .ToList();
            foreach (var edit in texts)
                edit.Owner = Innermost(moves.Where(move => move != edit && (edit.IsDeletion
                    ? move.Start <= edit.At && edit.At < move.End
                    : move.Start < edit.At && edit.At < move.End || !move.InclusiveRange && (edit.At == move.Start || edit.At == move.End))));
            foreach (var move in moves)
                move.Parent = Innermost(moves.Where(other => other != move && other.Start <= move.Start && move.End <= other.End));

            var output = new StringBuilder(text.Length);
            Render(output, text, deleted, texts.ToLookup(edit => edit.At), moves.ToLookup(move => move.Start), null, 0, text.Length);
            return output.ToString();
        }

        /// <summary>
        /// Writes the original text from 'from' to 'to' as the owner sees it: the texts it owns,
        /// and its characters less the deleted ones and those of the moves nested in it.
        /// </summary>
        private static void Render(StringBuilder output, string text, bool[] deleted, ILookup<int, Edit> textsAt, ILookup<int, Edit> movesFrom, Edit owner, int from, int to)
        {
            for (var offset = from; offset <= to; offset++)
            {
                foreach (var edit in textsAt[offset].Where(edit => edit.Owner == owner))
                {
                    if (edit.IsMove)
                        Render(output, text, deleted, textsAt, movesFrom, edit, edit.Start, edit.End);
                    else
                        output.Append(edit.Text);
                }

                if (offset == to)
                    break;

                var nested = movesFrom[offset].FirstOrDefault(move => move.Parent == owner && move.End > offset);
                if (nested != null)
                    offset = nested.End - 1;
                else if (!deleted[offset])
                    output.Append(text[offset]);
            }
        }

        private static Edit Innermost(IEnumerable<Edit> moves)
        {
            return moves.OrderBy(move => move.End - move.Start).FirstOrDefault();
        }

        private static Edit EditFor(SourceUpdate update, int order, Document document)
        {
            var edit = new Edit { Order = order, Text = update.Text, InclusiveRange = update.InclusiveRange };
            if (update.Range != null)
            {
                edit.Start = document.GetOffset(update.Range.Start.Line, update.Range.Start.Column);
                edit.End = document.GetOffset(update.Range.End.Line, update.Range.End.Column) + (update.Destination == null || update.InclusiveRange ? 1 : 0);
            }
            edit.IsMove = update.Range != null && update.Destination != null;
            edit.IsDeletion = update.Range != null && update.Destination == null;
            edit.At = update.Destination != null ? document.GetOffset(update.Destination.Line, update.Destination.Column) : edit.Start;
            return edit;
        }

        /// <summary>
        /// An edit by offsets: Start to End (excluded) is its range, At where its text is written.
        /// </summary>
        private class Edit
        {
            public int Order;
            public int Start;
            public int End;
            public int At;
            public string Text;
            public bool IsMove;
            public bool IsDeletion;
            public bool InclusiveRange;
            public Edit Owner;
            public Edit Parent;

            public bool Contains(Edit other)
            {
                return Start <= other.Start && other.Start < End && other.End <= End;
            }
        }
    }
}
