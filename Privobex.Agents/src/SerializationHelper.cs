/*
 * Serialization pieces shared by method calls and jobs: the formatter, a reference to a method
 * that the agent can look up again, and the lookup itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Privobex.Agents
{
    internal sealed class RemoteMethodSerializationContext
    {
    }

    /// <summary>
    /// A binary formatter that wraps each object in a one-item array, because the formatter itself
    /// cannot write null, which a void method or an empty result returns.
    /// </summary>
    internal sealed class SerializationHelper
    {
        private readonly BinaryFormatter formatter;

        private SerializationHelper(object context)
            => this.formatter = new BinaryFormatter { Context = new StreamingContext(StreamingContextStates.Remoting, context) };

        public static SerializationHelper CreateSerializer(object context) => new SerializationHelper(context);

        public void Serialize(Stream stream, object graph) => this.formatter.Serialize(stream, new[] { graph });

        public object Deserialize(Stream stream) => ((object[])this.formatter.Deserialize(stream))[0];
    }

    [Serializable]
    internal sealed class MethodReference
    {
        public MethodReference(MethodInfo method)
        {
            this.TypeName = method.DeclaringType.AssemblyQualifiedName;
            this.Name = method.Name;
            this.ParameterTypes = method.GetParameters().Select(p => p.ParameterType.AssemblyQualifiedName).ToArray();
        }

        public string TypeName { get; }
        public string Name { get; }
        public string[] ParameterTypes { get; }
    }

    internal static class RemoteMethodRegistrar
    {
        public static MethodBase GetMethodByReference(MethodReference reference)
        {
            var type = Type.GetType(reference.TypeName, true);
            var method = type.GetMethod(
                reference.Name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance,
                null,
                reference.ParameterTypes.Select(t => Type.GetType(t, true)).ToArray(),
                null
            );
            return method ?? throw new MissingMethodException(type.FullName, reference.Name);
        }
    }
}
