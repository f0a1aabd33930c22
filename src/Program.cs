/*
 * Command-line entry point: the first argument not starting with '-' names the rules file, and the
 * rest name scripts. Options add references, preprocessor symbols, the force flag and named
 * features to the parameters. The scripts then go through the updater pass after pass until it
 * stops asking for more. Only scripts whose text changed are written back and printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;

namespace CSharpUpdater
{
    /// <summary>
    /// CSharpUpdater &lt;rules file&gt; [-r:&lt;assembly path&gt;]... [-define:&lt;A;B&gt;] [-unsafe[+|-]] [-force] &lt;script.cs&gt;...
    /// Updates the scripts by the rules, writes each updated one back and prints its path.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var parameters = new UpdaterParameters();
            var files = new List<string>();
            var forceUpdate = false;
            // Options are told apart only by prefix, tested in this order. Only the exact '-force'
            // sets the flag. Any other dash argument, such as '-unsafe+', becomes a feature.
            foreach (var arg in args)
            {
                if (!arg.StartsWith("-"))
                    files.Add(arg);
                else if (arg.StartsWith("-r:"))
                    parameters.References.Add(arg.Substring("-r:".Length));
                else if (arg.StartsWith("-define:"))
                    foreach (var symbol in arg.Substring("-define:".Length).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        parameters.Defines.Add(symbol);
                else if (arg == "-force")
                    forceUpdate = true;
                else
                    AddFeature(parameters.Features, arg.Substring(1));
            }
            // Fewer than two files means there is no script to update, so usage is printed and the
            // exit code is 1.
            if (files.Count < 2)
            {
                Console.Error.WriteLine("usage: CSharpUpdater <rules file> [-r:<assembly path>]... [-define:<A;B>] [-unsafe[+|-]] [-force] <script.cs>...");
                return 1;
            }

            IConfigurationProvider configuration;
            try
            {
                // A rules file that fails to parse with FormatException ends the run with its
                // message and code 1, before any script is read.
                configuration = new RulesConfigurationProvider(files[0], File.ReadAllText(files[0]));
            }
            catch (FormatException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            var scripts = files.Skip(1).Select(path => new SourceFile(path, File.ReadAllText(path))).ToArray();
            // The texts as read are kept so that only scripts the passes actually changed get
            // written.
            var originals = scripts.Select(script => script.Contents).ToArray();
            var updater = new CSharpUpdater(configuration, forceUpdate);
            // Run executes at least once and repeats on the same, already updated scripts while
            // RequiresMorePasses is set.
            do
            {
                updater.Run(scripts, parameters);
            } while (updater.RequiresMorePasses);

            for (var index = 0; index < scripts.Length; index++)
            {
                if (scripts[index].Contents == originals[index])
                    continue;
                File.WriteAllText(scripts[index].FileName, scripts[index].Contents);
                Console.WriteLine(scripts[index].FileName);
            }
            return 0;
        }

        /// <summary>
        /// -name, -name+, -name- and -name:value give name the value "", "+", "-" and value.
        /// </summary>
        private static void AddFeature(IDictionary<string, string> features, string option)
        {
            // The colon is checked first, so '-lang:a+' stores 'a+' under 'lang', while '-unsafe-'
            // stores '-' under 'unsafe'. A later option with the same name overwrites an earlier
            // one.
            var colon = option.IndexOf(':');
            if (colon >= 0)
                features[option.Substring(0, colon)] = option.Substring(colon + 1);
            else if (option.EndsWith("+") || option.EndsWith("-"))
                features[option.Substring(0, option.Length - 1)] = option.Substring(option.Length - 1);
            else
                features[option] = string.Empty;
        }
    }
}
