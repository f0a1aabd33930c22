/*
 * Keeps every recorded update in one list, whatever id is asked for, so Count covers all updates
 * for the tree.
 */
using System.Collections.Generic;
using APIUpdater.Framework.Core.Replacements;

namespace CSharpUpdater
{
    public class ReplacementCollector : UpdateCollectorBase<object>
    {
        private readonly IList<SourceUpdate> _replacements = new List<SourceUpdate>();

        public int Count {get { return _replacements.Count; }}
        protected override IList<SourceUpdate> UpdatesFor(object updateId) { return _replacements; }
    }
}
