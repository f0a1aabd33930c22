using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace CSharpUpdater.Extensions
{
    static class CompilationExtensionMethods
    {
        public static ITypeSymbol FindTypeDeclarationByName(this CSharpCompilation compilation, string fqn)
        {
            // Source symbols are matched by simple or by qualified name, so a simple name that is
            // declared more than once makes SingleOrDefault throw.
            var type = compilation.GetSymbolsWithName(candidate => fqn.EndsWith(candidate), SymbolFilter.Type)
                                  .Cast<ITypeSymbol>()
                                  .SingleOrDefault(candidate => candidate.Name == fqn || candidate.AsTypeReferenceSpec().QualifiedName == fqn);

            if (type != null) return type;

            // Referenced assemblies are searched in reference order by metadata name, and the
            // first match wins.
            foreach (MetadataReference reference in compilation.References)
            {
                var assemblySymbol = (IAssemblySymbol) compilation.GetAssemblyOrModuleSymbol(reference);
                var typeSymbol = assemblySymbol.GetTypeByMetadataName(fqn);
                if (typeSymbol != null) return typeSymbol;
            }
            
            return null;
        }
    }
}
