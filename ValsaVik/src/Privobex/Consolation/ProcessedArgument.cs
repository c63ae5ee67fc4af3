/*
 * Plain mutable record of one processed argument; the nullable EnableDisable leaves room for a
 * third, unset state.
 */
namespace Privobex.Consolation
{
    internal sealed class ProcessedArgument
    {
        public string Name { get; set; }
        public bool IsOption { get; set; }
        public string OptionValue { get; set; }
        public bool? EnableDisable { get; set; }
        public string RawValue { get; set; }
    }
}
