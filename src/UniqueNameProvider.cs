namespace CSharpUpdater
{
    /// <summary>
    /// Names the variables that updates introduce after the place they come from, so that two
    /// made in one file differ.
    /// </summary>
    public class UniqueNameProvider
    {
        public static readonly UniqueNameProvider Instance = new UniqueNameProvider();

        public string MakeName(string prefix, int line, int column)
        {
            return $"{prefix}_{line}_{column}";
        }
    }
}
