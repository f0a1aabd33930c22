/*
 * Drops messages above the configured level and prints each remaining one on a single console line
 * as name, level and formatted text. The retargeting warning goes through the same filter at
 * Warning level.
 */
using System;

namespace APIUpdater.Framework.Log
{
    /// <summary>
    /// Writes an updater's messages, up to its level, to the console.
    /// </summary>
    public class ConsoleUpdateListener
    {
        private readonly LogLevel _level;
        private readonly string _name;

        public ConsoleUpdateListener(LogLevel level, string name)
        {
            _level = level;
            _name = name;
        }

        public void Log(LogLevel level, string format, params object[] args)
        {
            // A message is dropped when its level compares greater than the level given at
            // construction.
            if (level > _level)
                return;
            // The format follows string.Format rules, so a literal brace in it must be doubled.
            Console.WriteLine("{0}: {1}: {2}", _name, level, string.Format(format, args));
        }

        public void LogInvalidExpressionInMethodRetargeting(string expression, string location, string config)
        {
            // The arguments fill {0} with the location, {1} with the expression and {2} with the
            // rule.
            Log(LogLevel.Warning, "{0}: invalid expression in method retargeting: '{1}' is not a call, so it cannot be updated by {2}. Please, fix this manually.", location, expression, config);
        }
    }
}
