/*
 * Stand-in for the host product's execution engine, which is not part of this code: the statement
 * an operation is configured from, runtime variable names, the operation's configuration and
 * progress, and the contexts an operation runs and collects in, with OperationContext as the one
 * the host hands in. The agent is the Privobex.Agents client of the server the operation runs on;
 * the log is where the operation's messages go.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Privobex.Agents;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine
{
    public sealed class ActionStatement
    {
        public ActionStatement(string operationName, IDictionary<string, string> arguments)
        {
            this.OperationName = operationName;
            this.Arguments = new Dictionary<string, string>(arguments ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
        }

        public string OperationName { get; }
        public IReadOnlyDictionary<string, string> Arguments { get; }
    }

    public sealed class RuntimeVariableName : IEquatable<RuntimeVariableName>
    {
        public RuntimeVariableName(string name) => this.Name = name;

        public string Name { get; }

        public bool Equals(RuntimeVariableName other) => StringComparer.OrdinalIgnoreCase.Equals(this.Name, other?.Name);
        public override bool Equals(object obj) => this.Equals(obj as RuntimeVariableName);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name);
        public override string ToString() => this.Name;
    }
}

namespace Privobex.ExecutionEngine.Executer
{
    public interface IOperationConfiguration
    {
        string this[string propertyName] { get; }
    }

    public sealed class OperationConfiguration : IOperationConfiguration
    {
        private readonly ActionStatement statement;

        public OperationConfiguration(Type operationType, ActionStatement statement)
        {
            this.OperationType = operationType;
            this.statement = statement;
        }

        public Type OperationType { get; }

        public string this[string propertyName] => this.statement.Arguments.TryGetValue(propertyName, out var value) ? value : null;
    }

    public sealed class OperationProgress
    {
        public int? Percent { get; set; }
        public string Message { get; set; }
    }

    public interface IRemoteOperationExecutionContext
    {
        CancellationToken CancellationToken { get; }
    }
}

namespace Privobex.Extensibility.Operations
{
    public interface IOperationExecutionContext
    {
        PrivobexAgentClientBase Agent { get; }
        ILogSink Log { get; }
        CancellationToken CancellationToken { get; }
    }

    public interface IOperationCollectionContext
    {
        PrivobexAgentClientBase Agent { get; }
        ILogSink Log { get; }
    }

    /// <summary>
    /// The plain context the host hands an operation: the agent of the server it runs on, the log
    /// and the run's cancellation.
    /// </summary>
    public sealed class OperationContext : IOperationExecutionContext, IOperationCollectionContext, IRemoteOperationExecutionContext
    {
        public OperationContext(PrivobexAgentClientBase agent, ILogSink log, CancellationToken cancellationToken = default)
        {
            this.Agent = agent;
            this.Log = log;
            this.CancellationToken = cancellationToken;
        }

        public PrivobexAgentClientBase Agent { get; }
        public ILogSink Log { get; }
        public CancellationToken CancellationToken { get; }
    }

    public sealed class OperationInputState
    {
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
    }
}
