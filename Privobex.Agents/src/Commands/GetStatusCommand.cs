/*
 * Agent command that reports the hosted process's state: its active session ids, its assembly
 * version, and facts about the host such as architecture, separators, text encoding, newline and
 * OS version. The request carries no data. The reply writes a session count, then each id as a
 * string, then seven strings in a fixed order. DeserializeResponse reads the same sequence back
 * into a new status object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privobex.Agents.Hosting;

namespace Privobex.Agents.Commands
{
    [AgentCommand(CommandCodes.GetStatus)]
    internal sealed class GetStatusCommand : AgentCommand<HostedAgentStatus>
    {
      /// <summary>
      /// Architecture comes from the operating system rather than the process, so a 32-bit process
      /// on 64-bit Windows still reports X64. Encoding is the web name of the system default
      /// encoding on Win32NT and utf-8 on every other platform.
      /// </summary>
      public override Task<HostedAgentStatus> GetResponseAsync() => Task.FromResult(new HostedAgentStatus()
      {
        ActiveSessions = HostedAgentProcess.Instance.GetSessions(),
        Version = Util.GetVersionString(typeof (HostedAgentProcess).Assembly),
        ProcesserArchitecture = Environment.Is64BitOperatingSystem ? "X64" : "X86",
        DecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator,
        DirectorySeperator = new string(Path.DirectorySeparatorChar, 1),
        Encoding = Environment.OSVersion.Platform == PlatformID.Win32NT ? Encoding.Default.WebName : Encoding.UTF8.WebName,
        NewLine = Environment.NewLine,
        OSVersion = Environment.OSVersion.ToString()
      });

      protected override void Serialize(Stream stream)
      {
      }

      protected override void Deserialize(Stream stream)
      {
      }

      /// <summary>
      /// Every field is written as a length-prefixed string, so a null field makes BinaryWriter
      /// throw.
      /// </summary>
      public override void SerializeResponse(Stream stream, HostedAgentStatus result)
      {
        BinaryWriter binaryWriter = new BinaryWriter(stream, Encoding.UTF8);
        binaryWriter.Write(result.ActiveSessions.Count);
        foreach (Guid session in result.ActiveSessions)
          binaryWriter.Write(session.ToString());
        binaryWriter.Write(result.Version);
        binaryWriter.Write(result.ProcesserArchitecture);
        binaryWriter.Write(result.DecimalSeparator);
        binaryWriter.Write(result.DirectorySeperator);
        binaryWriter.Write(result.Encoding);
        binaryWriter.Write(result.NewLine);
        binaryWriter.Write(result.OSVersion);
      }

      public override HostedAgentStatus DeserializeResponse(Stream stream)
      {
        BinaryReader binaryReader = new BinaryReader(stream, Encoding.UTF8);
        // The count comes first so that the array can be sized before the ids are read. For
        // example, 2 sessions are sent as the count 2 followed by two Guid strings.
        Guid[] sessions = new Guid[binaryReader.ReadInt32()];
        for (int index = 0; index < sessions.Length; ++index)
          sessions[index] = Guid.Parse(binaryReader.ReadString());
        HostedAgentStatus hostedAgentStatus = new HostedAgentStatus();
        hostedAgentStatus.ActiveSessions = sessions;
        hostedAgentStatus.Version = binaryReader.ReadString();
        hostedAgentStatus.ProcesserArchitecture = binaryReader.ReadString();
        hostedAgentStatus.DecimalSeparator = binaryReader.ReadString();
        hostedAgentStatus.DirectorySeperator = binaryReader.ReadString();
        hostedAgentStatus.Encoding = binaryReader.ReadString();
        hostedAgentStatus.NewLine = binaryReader.ReadString();
        hostedAgentStatus.OSVersion = binaryReader.ReadString();
        return hostedAgentStatus;
      }
    }
}
