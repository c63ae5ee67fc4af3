/*
 * Agent command that returns the hosted process's temporary folder, taken from ExtensionsTempPath,
 * as one length-prefixed UTF-8 string. The request body is empty, so Serialize and Deserialize do
 * nothing.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Privobex.Agents.Hosting;

namespace Privobex.Agents.Commands
{
    [AgentCommand(CommandCodes.GetTempPath)]
    internal sealed class GetTempPathCommand : AgentCommand<string>
    {
      public override Task<string> GetResponseAsync() => Task.FromResult(HostedAgentProcess.ExtensionsTempPath);

      public override void SerializeResponse(Stream stream, string result)
      {
        new BinaryWriter(stream, Encoding.UTF8).Write(result);
      }

      public override string DeserializeResponse(Stream stream) => new BinaryReader(stream, Encoding.UTF8).ReadString();

      protected override void Serialize(Stream stream)
      {
      }

      protected override void Deserialize(Stream stream)
      {
      }
    }
}
