/*
 * A list of objects written to and read from a stream as one unit. The binary formatter keeps the
 * object graph whole, so references between the objects are already restored once the list is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Privobex.Agents.Reflection
{
    public sealed class SerializationContext
    {
    }

    internal sealed class AgentObjectReferenceCollection
    {
        private readonly SerializationContext context;

        public AgentObjectReferenceCollection(SerializationContext context) => this.context = context;

        public List<object> Objects { get; private set; } = new List<object>();

        public void Add(object item) => this.Objects.Add(item);

        public void SerializeToStream(Stream stream) => SerializationHelper.CreateSerializer(this.context).Serialize(stream, this.Objects);

        public void LoadFromStream(Stream stream) => this.Objects = (List<object>)SerializationHelper.CreateSerializer(this.context).Deserialize(stream);

        public void ResolveObjectReferences()
        {
        }
    }
}
