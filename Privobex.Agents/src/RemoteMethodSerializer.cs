/*
 * Encodes a method call as two objects written one after the other: first a list of the reflected
 * type, then the target for instance methods, then the arguments; second, a method reference.
 * Deserialize reads them back in the same order and resolves the reference through
 * RemoteMethodRegistrar. Responses are written and read as one object. Each call builds a fresh
 * serialization context, so no state carries over between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Privobex.Agents
{
    [Undisclosed]
    internal static class RemoteMethodSerializer
    {
        public static void Serialize(MethodBase method, object targetObject, object[] arguments, Stream stream)
        {
            if (method == null)
                throw new ArgumentNullException(nameof(method));
            // Static methods must have no target and instance methods must have one, because
            // Deserialize chooses the list layout from IsStatic alone.
            if (method.IsStatic != (targetObject == null))
                throw new ArgumentException("Target object should be null for static methods and non-null for instance methods.", nameof(targetObject));

            // Example: obj.Bar(1, 2) becomes [Foo, obj, 1, 2] and static Foo.Baz(1, 2) becomes
            // [Foo, 1, 2]; null arguments leave only the header.
            var newArguments = new List<object> { method.ReflectedType };
            if (!method.IsStatic)
                newArguments.Add(targetObject);
            if (arguments != null)
                newArguments.AddRange(arguments);

            var serializer = SerializationHelper.CreateSerializer(new RemoteMethodSerializationContext());
            serializer.Serialize(stream, newArguments);

            // The cast accepts only MethodInfo, so a ConstructorInfo throws InvalidCastException
            // here, after the argument list has already been written.
            serializer.Serialize(stream, new MethodReference((MethodInfo)method));
        }
        public static DeserializedMethod Deserialize(Stream stream)
        {
            var serializer = SerializationHelper.CreateSerializer(new RemoteMethodSerializationContext());
            var args = (List<object>)serializer.Deserialize(stream);
            var methodRef = (MethodReference)serializer.Deserialize(stream);

            var method = RemoteMethodRegistrar.GetMethodByReference(methodRef);
            // Index 0 holds the reflected type, so an instance target sits at index 1 and the
            // arguments follow a header of one or two items.
            var targetObject = method.IsStatic ? null : args[1];
            var arguments = args.Skip(method.IsStatic ? 1 : 2).ToArray();

            return new DeserializedMethod(method, targetObject, arguments);
        }
        public static void SerializeResponse(Stream stream, object response)
        {
            var serializer = SerializationHelper.CreateSerializer(new RemoteMethodSerializationContext());
            serializer.Serialize(stream, response);
        }
        public static object DeserializeResponse(Stream stream)
        {
            var serializer = SerializationHelper.CreateSerializer(new RemoteMethodSerializationContext());
            return serializer.Deserialize(stream);
        }

        public sealed class DeserializedMethod
        {
            public DeserializedMethod(MethodBase method, object targetObject, object[] arguments)
            {
                this.Method = method;
                this.TargetObject = targetObject;
                this.Arguments = arguments;
            }

            public MethodBase Method { get; }
            public object TargetObject { get; }
            public object[] Arguments { get; }
        }
    }
}
