using System;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CSharpUpdater.Tests
{
    /// <summary>
    /// Runs the program on a script in a new folder, as a user would, against the running .NET's
    /// core library.
    /// </summary>
    static class Updater
    {
        static readonly string[] CoreLibraries =
        {
            typeof(object).Assembly.Location,
            Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "System.Runtime.dll")
        };

        public static readonly string Engine = "-r:" + typeof(UnityEngine.Component).Assembly.Location;

        /// <summary>
        /// Compiles an API that scripts are updated against and returns the option referencing it.
        /// </summary>
        public static string Api(string source)
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Api.dll");
            var result = CSharpCompilation.Create("Api", new[] { CSharpSyntaxTree.ParseText(source) },
                                                  CoreLibraries.Select(library => MetadataReference.CreateFromFile(library)),
                                                  new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)).Emit(path);
            Assert.True(result.Success, string.Join(Environment.NewLine, result.Diagnostics));
            return "-r:" + path;
        }

        /// <summary>
        /// Returns the program's exit code, the script as it stands after the run and what the
        /// program printed.
        /// </summary>
        public static (int ExitCode, string Script, string Output) Run(string rules, string script, params string[] options)
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var rulesPath = Path.Combine(folder, "rules.txt");
            var scriptPath = Path.Combine(folder, "Script.cs");
            File.WriteAllText(rulesPath, rules);
            File.WriteAllText(scriptPath, script);

            var output = new StringWriter();
            var (stdout, stderr) = (Console.Out, Console.Error);
            Console.SetOut(output);
            Console.SetError(output);
            try
            {
                var args = new[] { rulesPath }.Concat(CoreLibraries.Select(library => "-r:" + library)).Concat(options).Append(scriptPath);
                return (Program.Main(args.ToArray()), File.ReadAllText(scriptPath), output.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }
        }
    }
}
