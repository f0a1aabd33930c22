using System;
using APIUpdater.Framework.Configuration;
using Xunit;

namespace CSharpUpdater.Tests
{
    public class RulesConfigurationProviderTests
    {
        [Fact]
        public void RejectsALineItCannotReadWithItsNumber()
        {
            foreach (var rule in new[] { "rename Lib.A Lib.B", "member Lib.Api.Old Lib.Api::New", "retarget Lib.A::M(Lib.B) Lib.B::M(Lib.A) first" })
            {
                var error = Assert.Throws<FormatException>(() => new RulesConfigurationProvider("rules.txt", "# rules\n\n" + rule));
                // The message starts with the file name, the line number and the rule text.
                Assert.StartsWith("rules.txt(3): " + rule, error.Message);
            }
        }
    }
}
