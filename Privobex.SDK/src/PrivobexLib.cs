/*
 * Shared values of the SDK: a finished task to return from synchronous work, and UTF-8 without a
 * byte-order mark.
 */
using System.Text;
using System.Threading.Tasks;

namespace Privobex
{
    public static class PrivobexLib
    {
        public static Task NullTask { get; } = Task.FromResult<object>(null);
        public static UTF8Encoding UTF8Encoding { get; } = new UTF8Encoding(false);
    }
}

namespace Privobex
{
    /// <summary>
    /// Argument helpers: a value that stands for null, and an integer that may not parse.
    /// </summary>
    public static class AH
    {
        public static string NullIf(string value, string nullValue) => value == nullValue ? null : value;

        public static int? ParseInt(string value) => int.TryParse(value, out var result) ? result : (int?)null;
    }
}
