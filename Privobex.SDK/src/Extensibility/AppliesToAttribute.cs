/*
 * Marks which products an extension type applies to, and the attributes and results that
 * extensions share: a required setting and the outcome of testing a configuration.
 */
using System;

namespace Privobex.Extensibility
{
    /// <summary>
    /// Each member is a separate bit, so products combine. For example the first and third members
    /// together give 1 | 4 = 5, and a check for one product masks that bit.
    /// </summary>
    [Flags]
    public enum PrivobexProduct
    {
        BuildMaster = 1,
        ProGet = 2,
        Otter = 4,
        Hedgehog = 8
    }

    /// <summary>
    /// With Inherited set, derived classes are treated as carrying the attribute of their base, so
    /// one mark covers a whole type family.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public sealed class AppliesToAttribute : Attribute
    {
        public AppliesToAttribute(PrivobexProduct products) => this.Products = products;

        public PrivobexProduct Products { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ScriptAliasAttribute : Attribute
    {
        public ScriptAliasAttribute(string alias) => this.Alias = alias;

        public string Alias { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutputAttribute : Attribute
    {
    }

    public sealed class ConfigurationTestResult
    {
        /// <summary>
        /// The constructor is private, so results come only from Success or Failure.
        /// </summary>
        private ConfigurationTestResult(bool isSuccess, string errorMessage) => (this.IsSuccess, this.ErrorMessage) = (isSuccess, errorMessage);

        /// <summary>
        /// Success is one shared instance, with IsSuccess true and a null message.
        /// </summary>
        public static ConfigurationTestResult Success { get; } = new ConfigurationTestResult(true, null);

        public bool IsSuccess { get; }
        public string ErrorMessage { get; }

        /// <summary>
        /// Failure does not check the message, so a null or empty one is accepted as given.
        /// </summary>
        public static ConfigurationTestResult Failure(string errorMessage) => new ConfigurationTestResult(false, errorMessage);
    }
}
