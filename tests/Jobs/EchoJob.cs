/*
 * Defines a serializable test job and its executer. The executer writes a started message with the
 * job text to the context stream, optionally waits until it is cancelled, and then returns the
 * text in upper case. Response data handed back to the executer is read as text into the job's
 * Received list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;

namespace Privobex.Tests
{
    /// <summary>
    /// A job in an assembly of its own, which a hosted agent loads from its Extensions folder.
    /// </summary>
    [Serializable]
    public sealed class EchoJob : RemoteJob
    {
        [NonSerialized]
        public List<string> Received = new List<string>();
        public string Text;
        public bool WaitForCancel;

        public override RemoteJobExecuter Executer => new EchoExecuter();
    }

    public sealed class EchoExecuter : RemoteJobExecuter
    {
        public override async Task<object> ExecuteAsync(RemoteJob job, RemoteJobExecutionContext context, CancellationToken cancellationToken)
        {
            var echo = (EchoJob)job;
            context.WriteToStream(Encoding.UTF8.GetBytes("started " + echo.Text));
            if (echo.WaitForCancel)
                await Task.Delay(Timeout.Infinite, cancellationToken);
            return echo.Text.ToUpperInvariant();
        }

        public override void HandleResponseData(RemoteJob job, Stream data)
            => ((EchoJob)job).Received.Add(new StreamReader(data).ReadToEnd());
    }
}
