/*
 * Base for stored-procedure calls. A subclass supplies the connection and builds each command, and
 * the protected Execute methods run it as a data reader opened with
 * CommandBehavior.CloseConnection. The reader is wrapped in a DbResult, whose disposal closes the
 * reader and with it the connection. The table methods map each row to a new TRow using the column
 * descriptors and parsers of DBTable<TRow>: EnumerateTable streams rows, and ExecuteTableAsync
 * buffers them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Extensibility;

namespace Privobex.Data
{
    /// <summary>
    /// Represents a SQL Server database connection for the purpose of
    /// calling stored procedures.
    /// </summary>
    public abstract partial class DatabaseContext : IDisposable
    {
        /// <summary>
        /// Gets or sets the user that is modifying the information in the database.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Gets or sets the command timeout in seconds; a null value is no timeout
        /// </summary>
        public int? Timeout { get; set; }

        private DbTransaction transaction;

        /// <summary>
        /// The connection must come back open, because ExecuteReader throws
        /// InvalidOperationException on a closed connection; the reader then owns closing it.
        /// </summary>
        protected internal abstract DbConnection CreateConnection();
        protected internal abstract Task<DbConnection> CreateConnectionAsync();
        /// <summary>
        /// Builds the command for the procedure from the parameters; the Execute methods attach the
        /// connection afterwards.
        /// </summary>
        protected internal abstract DbCommand CreateCommand(string storedProcName, GenericDbParameter[] parameters);

        /// <summary>
        /// Begins a transaction using serializable isolation.
        /// </summary>
        public void BeginTransaction()
        {
            this.transaction = this.CreateConnection().BeginTransaction(IsolationLevel.Serializable);
        }
        /// <summary>
        /// Rolls back the current database transaction.
        /// </summary>
        public void RollbackTransaction()
        {
            var conn = this.transaction.Connection;
            this.transaction.Rollback();
            this.EndTransaction(conn);
        }
        /// <summary>
        /// Commits the current database transaction.
        /// </summary>
        public void CommitTransaction()
        {
            var conn = this.transaction.Connection;
            this.transaction.Commit();
            this.EndTransaction(conn);
        }
        /// <summary>
        /// Takes the connection read before Commit or Rollback, after which the transaction no
        /// longer gives it.
        /// </summary>
        private void EndTransaction(DbConnection conn)
        {
            this.transaction.Dispose();
            conn?.Dispose();
            this.transaction = null;
        }

        /// <summary>
        /// Disposes of any open transactions and connections.
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed before Dispose(true) runs; subclasses release their
            // resources by overriding Dispose(bool).
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }
        /// <summary>
        /// Releases any unmanaged resources and optionally disposes of managed resources.
        /// </summary>
        /// <param name="disposing">True if managed resource releases should be performend.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this.transaction != null)
                this.RollbackTransaction();
        }
        /// <summary>
        /// Gets the database connection string.
        /// </summary>
        /// <returns>Database connection string.</returns>
        protected internal virtual string GetConnectionString()
        {
            // Returns null in this class; a subclass overrides it to supply one.
            return null;
        }
        
        #region Execute
        /// <summary>
        /// The caller owns the returned result and must dispose it to close the reader and
        /// connection.
        /// </summary>
        protected IDbDataResult Execute(string storedProcName, GenericDbParameter[] parameters)
        {
            return this.ExecuteInternal(storedProcName, parameters);
        }
        protected void ExecuteNonQuery(string storedProcName, GenericDbParameter[] parameters)
        {
            using (var result = this.ExecuteInternal(storedProcName, parameters))
            {
                // Reads through and discards every row of the first result set before disposal
                // closes the reader and connection.
                while (result.Reader.Read())
                {
                }
            }
        }
        /// <summary>
        /// An iterator: nothing runs until enumeration starts. The connection stays open until the
        /// last row is read or the enumerator is disposed, which runs the using block's disposal.
        /// </summary>
        protected IEnumerable<TRow> EnumerateTable<TRow>(string storedProcName, GenericDbParameter[] parameters) where TRow : class, new()
        {
            // The count returned after preparing DBTable<TRow>'s column descriptors is passed to
            // each name lookup below.
            int length = DBTable<TRow>.PopulateDescriptors();
            List<int> resultList = new List<int>(20);
            List<int> ordinals = new List<int>(20);
            DBTable<TRow>.TypeParser[] parserList = null;

            using (var result = this.ExecuteInternal(storedProcName, parameters))
            {
                while (result.Reader.Read())
                {
                    resultList.Clear();
                    ordinals.Clear();
                    // Each reader column is looked up by exact, case-sensitive name, and columns
                    // whose lookup gives -1 are skipped.
                    for (int i = 0; i < result.Reader.FieldCount; ++i)
                    {
                        string columnName = result.Reader.GetName(i);
                        int index = DBTable<TRow>.ColumnDescriptors.Find(cd => cd.ColumnName == columnName, length);
                        if (index != -1)
                        {
                            resultList.Add(index);
                            ordinals.Add(i);
                        }
                    }
                    TRow row = new TRow();
                    // The parser array is built from the first row's matches and reused for every
                    // later row.
                    if (parserList == null)
                    {
                        parserList = resultList.Select(i => DBTable<TRow>.ColumnDescriptors[i].ColumnTypeParser).ToArray();
                    }
                    int j = 0;
                    foreach (var cd in parserList)
                    {
                        // The j-th parser gets the reader, the value of the column it matched
                        // and the new row, which it fills in.
                        parserList[j](result.Reader, result.Reader.GetValue(ordinals[j]), row);
                        ++j;
                    }
                    // Yielding inside the using keeps the reader open between rows.
                    yield return row;
                }
            }
        }
        internal virtual DbResult ExecuteInternal(string storedProcName, GenericDbParameter[] parameters)
        {
            var command = this.CreateCommand(storedProcName, parameters);
            if (this.Enlist(command))
                return new DbResult(command, this, command.ExecuteReader()) { Source = parameters };
            var conn = this.CreateConnection();
            command.Connection = conn;
            try
            {
                // CloseConnection ties the connection's lifetime to the reader that DbResult wraps.
                return new DbResult(command, this, command.ExecuteReader(CommandBehavior.CloseConnection)) { Source = parameters };
            }
            catch
            {
                // No reader owns the connection when ExecuteReader throws, so it is released here.
                command.Dispose();
                conn.Dispose();
                throw;
            }
        }

        protected Task<IDbDataResult> ExecuteAsync(string storedProcName, GenericDbParameter[] parameters)
        {
            return this.ExecuteInternalAsync(storedProcName, parameters);
        }
        /// <summary>
        /// The result is whatever Value the caller's parameter at outParameterIndex holds once the
        /// reader has been drained and disposed. The cast throws InvalidCastException for DBNull or
        /// another type, and NullReferenceException for null when TResult is a value type.
        /// </summary>
        protected async Task<TResult> ExecuteScalarAsync<TResult>(string storedProcName, GenericDbParameter[] parameters, int outParameterIndex)
        {
            await this.ExecuteNonQueryAsync(storedProcName, parameters).ConfigureAwait(false);
            return (TResult)parameters[outParameterIndex].Value;
        }
        /// <summary>
        /// Drains the first result set like ExecuteNonQuery, then disposes the result.
        /// </summary>
        protected async Task ExecuteNonQueryAsync(string storedProcName, GenericDbParameter[] parameters)
        {
            using (var result = await this.ExecuteInternalAsync(storedProcName, parameters).ConfigureAwait(false))
            {
                while (result.Reader.Read())
                {
                }
            }
        }
        /// <summary>
        /// Uses the same column mapping as EnumerateTable, but reads every row with ReadAsync and
        /// collects it into a list. The reader and connection are therefore closed before the list
        /// is returned, and an empty result gives an empty list.
        /// </summary>
        protected async Task<IList<TRow>> ExecuteTableAsync<TRow>(string storedProcName, GenericDbParameter[] parameters) where TRow : class, new()
        {
            int length = DBTable<TRow>.PopulateDescriptors();
            List<int> resultList = new List<int>();
            List<int> ordinals = new List<int>();
            DBTable<TRow>.TypeParser[] parserList = null;
            var returnList = new List<TRow>();

            using (var result = await this.ExecuteInternalAsync(storedProcName, parameters).ConfigureAwait(false))
            {
                while (await result.Reader.ReadAsync().ConfigureAwait(false))
                {
                    resultList.Clear();
                    ordinals.Clear();
                    for (int i = 0; i < result.Reader.FieldCount; ++i)
                    {
                        string columnName = result.Reader.GetName(i);
                        int index = DBTable<TRow>.ColumnDescriptors.Find(cd => cd.ColumnName == columnName, length);
                        if (index != -1)
                        {
                            resultList.Add(index);
                            ordinals.Add(i);
                        }
                    }
                    TRow row = new TRow();
                    if (parserList == null)
                    {
                        parserList = resultList.Select(i => DBTable<TRow>.ColumnDescriptors[i].ColumnTypeParser).ToArray();
                    }
                    int j = 0;
                    foreach (var cd in parserList)
                    {
                        parserList[j](result.Reader, result.Reader.GetValue(ordinals[j]), row);
                        ++j;
                    }
                    returnList.Add(row);
                }
            }

            return returnList;
        }
        internal virtual async Task<IDbDataResult> ExecuteInternalAsync(string storedProcName, GenericDbParameter[] parameters)
        {
            var command = this.CreateCommand(storedProcName, parameters);
            if (this.Enlist(command))
                return new DbResult(command, this, await command.ExecuteReaderAsync().ConfigureAwait(false)) { Source = parameters };
            // The command is built before the connection is awaited, and ConfigureAwait(false)
            // lets each step resume without the caller's synchronization context.
            var conn = await this.CreateConnectionAsync().ConfigureAwait(false);
            command.Connection = conn;
            try
            {
                var result = await DbResult.CreateAsync(command, this).ConfigureAwait(false);
                result.Source = parameters;
                return result;
            }
            catch
            {
                command.Dispose();
                conn.Dispose();
                throw;
            }
        }
        /// <summary>
        /// Inside a transaction, runs the command on its connection, which the reader then leaves open.
        /// </summary>
        private bool Enlist(DbCommand command)
        {
            command.CommandTimeout = this.Timeout ?? 0;
            if (this.transaction == null)
                return false;
            command.Connection = this.transaction.Connection;
            command.Transaction = this.transaction;
            return true;
        }
        internal void LogSqlCommand(DbCommand command)
        {
            Logger.Debug("Executing " + command.CommandText + (this.UserName == null ? "" : " for " + this.UserName));
        }
        #endregion

        internal sealed partial class DbResult : IDbDataResult
        {
            /// <summary>
            /// Both are get-only, so only the constructor sets them.
            /// </summary>
            public DbDataReader Reader { get; }
            public DbParameterCollection Parameters { get; }
            /// <summary>
            /// The caller's parameters, which receive the output values once the reader is disposed.
            /// </summary>
            public GenericDbParameter[] Source { get; set; }

            public DbResult(DbCommand command, DatabaseContext context, DbDataReader reader)
            {
                this.Reader = reader;
                this.Parameters = command.Parameters;
            }

            public static async Task<DbResult> CreateAsync(DbCommand command, DatabaseContext context)
            {
                // The command is logged through the context before it is executed.
                context.LogSqlCommand(command);
                return new DbResult(command, context, await command.ExecuteReaderAsync(CommandBehavior.CloseConnection).ConfigureAwait(false));
            }

            /// <summary>
            /// Disposing the reader also closes the connection, since every reader here is opened
            /// with CloseConnection.
            /// </summary>
            public void Dispose()
            {
                this.Reader.Dispose();
                foreach (var p in this.Source ?? new GenericDbParameter[0])
                {
                    if (p.Direction != ParameterDirection.Input)
                        p.Value = this.Parameters[p.Name].Value;
                }
            }
        }
    }
}
