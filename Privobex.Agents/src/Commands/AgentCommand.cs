/*
 * Base of the commands an agent understands. A command is sent as its Int32 code followed by its
 * own body, and the agent finds the class again through the code in its AgentCommand attribute.
 * Commands with a result write it with SerializeResponse; by default it is one binary-formatted
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.Agents.Commands
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class AgentCommandAttribute : Attribute
    {
        public AgentCommandAttribute(int code) => this.Code = code;

        public int Code { get; }
    }

    internal abstract class AgentCommand
    {
        private static readonly Dictionary<int, Type> commandTypes = typeof(AgentCommand).Assembly.GetTypes()
            .Where(t => t.IsDefined(typeof(AgentCommandAttribute), false))
            .ToDictionary(t => t.GetCustomAttribute<AgentCommandAttribute>().Code);

        public CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

        public int Code => this.GetType().GetCustomAttribute<AgentCommandAttribute>().Code;

        public abstract Task ExecuteAsync();

        public virtual void Cancel() => this.CancellationTokenSource.Cancel();

        protected abstract void Serialize(Stream stream);

        protected abstract void Deserialize(Stream stream);

        /// <summary>
        /// Reads the code and then the body of the command class that carries it.
        /// </summary>
        public static AgentCommand Read(Stream stream)
        {
            int code = new BinaryReader(stream).ReadInt32();
            if (!commandTypes.TryGetValue(code, out var type))
                throw new InvalidDataException("Unknown agent command code " + code + ".");
            var command = (AgentCommand)Activator.CreateInstance(type);
            command.Deserialize(stream);
            return command;
        }

        public void Write(Stream stream)
        {
            new BinaryWriter(stream).Write(this.Code);
            this.Serialize(stream);
        }

        /// <summary>
        /// Runs the command and writes its response, if it has one, to the stream.
        /// </summary>
        internal virtual Task RunAsync(Stream response) => this.ExecuteAsync();

        internal virtual object ReadResponse(Stream response) => null;
    }

    internal abstract class AgentCommand<T> : AgentCommand
    {
        public abstract Task<T> GetResponseAsync();

        public override Task ExecuteAsync() => this.GetResponseAsync();

        public virtual void SerializeResponse(Stream stream, T result) => RemoteMethodSerializer.SerializeResponse(stream, result);

        public virtual T DeserializeResponse(Stream stream) => (T)RemoteMethodSerializer.DeserializeResponse(stream);

        internal override async Task RunAsync(Stream response) => this.SerializeResponse(response, await this.GetResponseAsync().ConfigureAwait(false));

        internal override object ReadResponse(Stream response) => this.DeserializeResponse(response);
    }
}
