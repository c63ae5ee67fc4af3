/*
 * Runs the console application's encrypt and decrypt commands on temp files. It checks that a
 * round trip restores the original bytes, and that bad arguments fail with exit code 1 and an
 * error message.
 */
using System;
using System.IO;
using Privobex.Consolation;
using Xunit;

namespace Privobex.Tests
{
    public class ValsaVikTests
    {
        [Fact]
        public void EncryptThenDecryptGivesBackTheBytes()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var plain = Path.Combine(dir, "in.txt");
            File.WriteAllText(plain, "attack at dawn, twice over");

            // Each command takes an input path and an output path and returns 0 on success; the
            // encrypted file must differ from the plain text.
            Assert.Equal(0, ConsoleApplication.Run(new[] { "encrypt", plain, Path.Combine(dir, "out.bin") }));
            Assert.Equal(0, ConsoleApplication.Run(new[] { "decrypt", Path.Combine(dir, "out.bin"), Path.Combine(dir, "back.txt") }));

            Assert.NotEqual(File.ReadAllBytes(plain), File.ReadAllBytes(Path.Combine(dir, "out.bin")));
            Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(Path.Combine(dir, "back.txt")));
        }

        [Fact]
        public void MissingArgumentOrUnknownCommandFails()
        {
            var error = new StringWriter();
            var old = Console.Error;
            Console.SetError(error);
            try
            {
                Assert.Equal(1, ConsoleApplication.Run(new[] { "decrypt", "in.bin" }));
                Assert.Contains("Missing required value: outputFile", error.ToString());
                Assert.Equal(1, ConsoleApplication.Run(new[] { "shred" }));
                Assert.Contains("Unknown command: shred", error.ToString());
            }
            finally
            {
                Console.SetError(old);
                // Environment.ExitCode is process-wide and becomes the test host's exit status, so
                // it is set back to 0 here.
                Environment.ExitCode = 0;
            }
        }
    }
}
