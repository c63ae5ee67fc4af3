/*
 * Agent command that passes a reflected method, its target object and its arguments to
 * InvokeMethodAsync on HostedAgentProcess.Instance.Instance, and returns the awaited result.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Agents.Hosting;

namespace Privobex.Agents.Commands
{
  [AgentCommand(CommandCodes.InvokeMethod)]
  internal sealed class InvokeMethodCommand : AgentCommand<object>
  {
    public MethodBase Method { get; set; }

    public object TargetObject { get; set; }

    public object[] Arguments { get; set; }

    public override async Task<object> GetResponseAsync() => await HostedAgentProcess.Instance.Instance.InvokeMethodAsync(this.Method, this.TargetObject, this.Arguments);

    protected override void Serialize(Stream stream) => RemoteMethodSerializer.Serialize(this.Method, this.TargetObject, this.Arguments, stream);

    protected override void Deserialize(Stream stream)
    {
      var call = RemoteMethodSerializer.Deserialize(stream);
      this.Method = call.Method;
      this.TargetObject = call.TargetObject;
      this.Arguments = call.Arguments;
    }
  }
}
