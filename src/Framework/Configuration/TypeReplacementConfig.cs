/*
 * Pairs a parsed source type with the type that replaces it.
 */
namespace APIUpdater.Framework.Configuration
{
    public class TypeReplacementConfig : UpdateConfig<TypeReferenceSpec>
    {
        public TypeReferenceSpec Target { get; set; }
    }
}
