/*
 * Numbers used by the AgentCommand attributes to identify each command class; job cancel uses 255,
 * set apart from 1 to 9.
 */
namespace Privobex.Agents
{
    internal static class CommandCodes
    {
      public const int InvokeMethod = 1;
      public const int FileOpen = 2;
      public const int FileClose = 3;
      public const int FileRead = 4;
      public const int FileWrite = 5;
      public const int FileSetLength = 6;
      public const int JobStart = 7;
      public const int GetStatus = 8;
      public const int GetTempPath = 9;
      public const int JobCancel = 255;
    }
}
