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
