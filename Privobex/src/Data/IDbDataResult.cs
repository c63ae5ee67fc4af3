using System;
using System.Data.Common;
using Privobex.Diagnostics;

namespace Privobex.Data
{
    /// <summary>
    /// Encapsulates the results of a query that includes a DataReader
    /// and output parameters that must be read after the DataReader
    /// is exhausted.
    /// </summary>
    public interface IDbDataResult : IDisposable
    {
        /// <summary>
        /// Gets the DataReader object representing the results of the query.
        /// </summary>
        DbDataReader Reader { get; }
        /// <summary>
        /// Gets the collection containing all parameters.
        /// </summary>
        DbParameterCollection Parameters { get; }
    }
}
