/*
 * Descriptions made of text and highlighted parts, such as a directory; ToString gives the plain
 * text. An extended description has a short part and an optional long one.
 */
namespace Privobex.Documentation
{
    public class RichDescription
    {
        public RichDescription(params object[] parts) => this.Parts = parts ?? new object[0];

        public object[] Parts { get; }

        public override string ToString() => string.Concat(this.Parts);
    }

    public sealed class ExtendedRichDescription
    {
        public ExtendedRichDescription(RichDescription shortDescription, RichDescription longDescription = null)
            => (this.ShortDescription, this.LongDescription) = (shortDescription, longDescription);

        public RichDescription ShortDescription { get; }
        public RichDescription LongDescription { get; }
    }

    public sealed class DirectoryHilite
    {
        public DirectoryHilite(string path) => this.Path = path;

        public string Path { get; }

        public override string ToString() => this.Path;
    }
}
