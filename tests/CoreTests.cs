/*
 * Exercises the core library against real collaborators: logging through registered messengers and
 * the console, persistence round trips, stored procedures on a PostgreSQL server, extension
 * package verification, data-domain code lookup and AJAX URL building. Several tests swap
 * process-wide state such as Console.Out, the Logger's messenger list and HttpContext.Current,
 * which is why parallel test runs are turned off for the assembly. The nested types are fixtures:
 * a messenger that records messages, a serializable shape and a row shape, a code domain, and a
 * database context that opens Npgsql connections and remembers them so a test can check that they
 * get closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Npgsql;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Serialization;
using Privobex.Web.Handlers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Privobex.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Keeps every message it is given, in arrival order, so a test can register it with Logger
        /// and then assert on levels and text.
        /// </summary>
        public sealed class CaptureMessenger : IMessenger
        {
            public readonly List<IMessage> Messages = new List<IMessage>();
            public void Message(IMessage message) => this.Messages.Add(message);
        }

        /// <summary>
        /// Both properties carry the persistence attribute and are expected to survive the XML,
        /// base64 and byte-array round trips.
        /// </summary>
        [SlimSerializable]
        public sealed class Sample
        {
            [Persistent] public string Name { get; set; }
            [Persistent] public int Count { get; set; }
        }

        /// <summary>
        /// Has no attributes; the stored procedure test expects these properties to be filled from
        /// result columns of the same name, with any other column skipped.
        /// </summary>
        public sealed class Row
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// Each public string constant is a code, and GetName turns the constant's name into words
        /// with a leading space, so PendingReview gives " Pending Review"; the Undocumented
        /// constant is expected to be left out of lookups and of ToArray.
        /// </summary>
        public sealed class StatusCodes : DataDomain<StatusCodes>
        {
            public const string PendingReview = "P";
            public const string Done = "D";
            [Undocumented] public const string Hidden = "H";
        }

        /// <summary>
        /// Only its name and declaring type matter, because the AJAX test expects the URL to name
        /// it Find, without the Async ending.
        /// </summary>
        internal static Task FindAsync(HttpContext context) => Task.FromResult(0);

        private sealed class PostgresContext : DatabaseContext
        {
            /// <summary>
            /// Read from an environment variable, with a local default so the database test can run
            /// without extra setup.
            /// </summary>
            internal static readonly string ConnectionString = Environment.GetEnvironmentVariable("PRIVOBEX_PG") ?? "Host=localhost;Username=privobex;Password=privobex;Database=privobex";
            /// <summary>
            /// Every connection this context hands out, so the test can check afterwards that each
            /// one was closed.
            /// </summary>
            internal readonly List<DbConnection> Opened = new List<DbConnection>();

            /// <summary>
            /// Connections are handed back already open and are recorded before being returned.
            /// </summary>
            protected internal override DbConnection CreateConnection()
            {
                var conn = new NpgsqlConnection(ConnectionString);
                conn.Open();
                this.Opened.Add(conn);
                return conn;
            }
            protected internal override async Task<DbConnection> CreateConnectionAsync()
            {
                var conn = new NpgsqlConnection(ConnectionString);
                await conn.OpenAsync();
                this.Opened.Add(conn);
                return conn;
            }
            protected internal override DbCommand CreateCommand(string storedProcName, GenericDbParameter[] parameters)
            {
                // Builds a stored-procedure command and sends a null parameter value as
                // DBNull.Value, as ADO.NET requires for SQL NULL; this also covers the output
                // parameter, which is created with a null value.
                var command = new NpgsqlCommand(storedProcName) { CommandType = CommandType.StoredProcedure };
                foreach (var p in parameters)
                    command.Parameters.Add(new NpgsqlParameter { ParameterName = p.Name, DbType = p.DbType, Size = p.Size, Direction = p.Direction, Value = p.Value ?? DBNull.Value });
                return command;
            }

            public Task<int> DoubleAsync(int n) => this.ExecuteScalarAsync<int>("privobex_double", new[] { new GenericDbParameter("@n", DbType.Int32, 0, ParameterDirection.Input, n), new GenericDbParameter("@doubled", DbType.Int32, 0, ParameterDirection.Output, null) }, 1);
            /// <summary>
            /// RowsAsync returns a materialized list, while Rows returns an enumerable that the
            /// test consumes inside a transaction.
            /// </summary>
            public Task<IList<Row>> RowsAsync(int n) => this.ExecuteTableAsync<Row>("privobex_rows", new[] { new GenericDbParameter("@n", DbType.Int32, 0, ParameterDirection.Input, n) });
            public IEnumerable<Row> Rows(int n) => this.EnumerateTable<Row>("privobex_rows", new[] { new GenericDbParameter("@n", DbType.Int32, 0, ParameterDirection.Input, n) });
        }

        [Fact]
        public void MessagesReachMessengersAndConsole()
        {
            // Console.Out is redirected before the console messenger is added, so that the
            // messenger's output lands in the StringWriter.
            var capture = new CaptureMessenger();
            var console = new StringWriter();
            var old = Console.Out;
            Console.SetOut(console);
            Logger.AddMessenger(capture);
            Logger.AddMessenger(new ConsoleMessenger());
            try
            {
                Logger.Information("started");
                Logger.Error("failed");
            }
            finally
            {
                // Clearing the messengers and restoring the console in finally keeps later tests
                // from writing into these fixtures, even if logging throws.
                Logger.ClearMessengers();
                Console.SetOut(old);
            }

            Assert.Equal(new[] { MessageLevel.Information, MessageLevel.Error }, capture.Messages.Select(m => m.Level).ToArray());
            // The console messenger is expected to write one line per message, in the form Level:
            // text.
            Assert.Equal(new[] { "Information: started", "Error: failed" }, console.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void PersistentPropertiesRoundTrip()
        {
            var sample = new Sample { Name = "alpha", Count = 3 };

            var fromXml = (Sample)Persistence.DeserializeFromPersistedObjectXml(Persistence.SerializeToPersistedObjectXml(sample));
            var fromBase64 = (Sample)Persistence.DeserializeFromBase64String(Persistence.SerializeToBase64String(sample));
            var fromBytes = (Sample)SlimBinaryFormatter.DeserializeFromByteArray(SlimBinaryFormatter.SerializeToByteArray(sample));

            foreach (var copy in new[] { fromXml, fromBase64, fromBytes })
                Assert.Equal(("alpha", 3), (copy.Name, copy.Count));
            // A null element comes back as an empty string, so the input a, null, c yields a,
            // empty, c.
            Assert.Equal(new[] { "a", "", "c" }, Persistence.DeserializeToStringArray(Persistence.SerializeStringArray(new[] { "a", null, "c" })));
        }

        [Fact]
        public async Task StoredProceduresRunOnPostgres()
        {
            using (var conn = new NpgsqlConnection(PostgresContext.ConnectionString))
            {
                conn.Open();
                // The doubling function can use CREATE OR REPLACE, but the rows function is
                // dropped first because PostgreSQL will not replace a function with a different
                // return type; Name and Count are quoted so that they keep their case and match
                // Row's properties.
                new NpgsqlCommand("CREATE OR REPLACE FUNCTION privobex_double(n integer, OUT doubled integer) AS $$ SELECT n * 2 $$ LANGUAGE sql;"
                    // A column that no property of Row takes comes first.
                    + "DROP FUNCTION IF EXISTS privobex_rows(integer);"
                    + "CREATE FUNCTION privobex_rows(n integer) RETURNS TABLE(note text, \"Name\" text, \"Count\" integer) AS $$ SELECT 'x', 'row' || i, i FROM generate_series(1, n) i $$ LANGUAGE sql;", conn).ExecuteNonQuery();
            }

            using (var context = new PostgresContext())
            {
                Assert.Equal(42, await context.DoubleAsync(21));
                // Generated row i becomes Name rowi and Count i, so two rows give row1:1 and
                // row2:2, with the leading note column ignored; 21 doubled gives the 42 checked
                // above.
                Assert.Equal(new[] { "row1:1", "row2:2" }, (await context.RowsAsync(2)).Select(r => r.Name + ":" + r.Count));
                // The synchronous enumeration runs while a transaction is open, and committing
                // afterwards must succeed.
                context.BeginTransaction();
                Assert.Equal(new[] { "row1:1", "row2:2", "row3:3" }, context.Rows(3).Select(r => r.Name + ":" + r.Count));
                context.CommitTransaction();
                // After the commit, and before the context is disposed, every connection the
                // context opened is expected to be closed already.
                Assert.All(context.Opened, c => Assert.Equal(ConnectionState.Closed, c.State));
            }
        }

        [Fact]
        public void VerifierReportsGoodPackageAndSkipsBrokenOne()
        {
            // A fresh temp folder for each run keeps the package files from clashing with those of
            // earlier runs.
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var extensions = Directory.CreateDirectory(Path.Combine(root, "extensions")).FullName;
            // A valid zip holding a real assembly under the .eicore.dll name makes the good
            // package, while Broken.upack is plain text that only carries the package extension.
            using (var zip = ZipFile.Open(Path.Combine(extensions, "Good.upack"), ZipArchiveMode.Create))
                zip.CreateEntryFromFile(typeof(Xunit.Abstractions.ITest).Assembly.Location, "Good.eicore.dll");
            File.WriteAllText(Path.Combine(extensions, "Broken.upack"), "not a zip");
            var manager = new PrivobexExtensionsManager(new ExtensionsManagerConfiguration
            {
                Core = typeof(Logger).Assembly,
                RedirectedAssemblyNames = new string[0],
                ExtensionsPath = extensions,
                ExtensionsTempPath = Directory.CreateDirectory(Path.Combine(root, "temp")).FullName,
                FileExtension = ".upack",
                ExtensibleTypes = new[] { typeof(IMessenger) }
            });
            var capture = new CaptureMessenger();
            Logger.AddMessenger(capture);
            try
            {
                // The broken package yields no load result but exactly one logged error, and Good
                // is reported under its file name without the extension.
                var result = Assert.Single(ExtensionsVerifier.GetAssemblyLoadResults(manager));
                Assert.Equal(("Good", ExtensionLoadStatus.Success), (result.Name, result.Status));
            }
            finally
            {
                Logger.ClearMessengers();
            }
            Assert.Equal(MessageLevel.Error, Assert.Single(capture.Messages).Level);

            // Loading the test assembly itself as an extension, with IMessenger as the only
            // extensible type, should find exactly one component, CaptureMessenger.
            var extension = PrivobexExtension.Load(typeof(CoreTests).Assembly, ExtensionLoadResult.Successful("Tests", typeof(CoreTests).Assembly), manager);
            Assert.Equal(typeof(CaptureMessenger), Assert.Single(extension.AllComponents).ComponentType);
        }

        [Fact]
        public void DataDomainLooksUpCodes()
        {
            Assert.Equal(" Pending Review", StatusCodes.GetName("P"));
            Assert.Null(StatusCodes.GetName("H"));
            // Validate rejects an undeclared code with ArgumentException, and ToArray puts Done
            // before Pending Review, which is not declaration order.
            Assert.Throws<ArgumentException>(() => StatusCodes.Validate("X"));
            Assert.Equal(new[] { " Done", " Pending Review" }, StatusCodes.ToArray());
        }

        [Fact]
        public void AjaxUrlNamesMethodAndType()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/app/", ""), new HttpResponse(TextWriter.Null));

            // The expected URL is the base URL, then the method name without Async, a dot, the
            // declaring type's full name, a comma and the assembly name.
            Assert.StartsWith(Ajax.BaseUrl + "Find." + typeof(CoreTests).FullName + ",Privobex.Tests/", Ajax.GetUrl(new Func<HttpContext, Task>(FindAsync)));
        }
    }
}
