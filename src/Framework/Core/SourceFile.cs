/*
 * Pairs a file name with its text; Contents stays settable, so a pass can store the updated text.
 */
namespace APIUpdater.Framework.Core
{
    public class SourceFile
    {
        public SourceFile(string fileName, string contents)
        {
            FileName = fileName;
            Contents = contents;
        }

        public string FileName { get; private set; }

        public string Contents { get; set; }
    }
}
