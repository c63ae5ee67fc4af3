/*
 * Empty marker attribute, at most one per parameter, which Program places on command parameters.
 */
using System;

namespace Privobex.Consolation
{
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class PositionalArgumentAttribute : Attribute
    {
    }
}
