// Stand-in for SQL Server (SQL Server cannot be had here): the types that the TDS front end
// (TdsServer) and the T-SQL engine on SQLite (Engine) hand to each other.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>A parameter of a request. Name keeps its '@' ("" for a positional value).</summary>
    public sealed class SqlParam
    {
        public string Name = "";
        /// <summary>null for NULL; otherwise string, byte, short, int, long, bool, double, decimal, DateTime, Guid or byte[].</summary>
        public object Value;
        public bool IsOutput;
    }

    /// <summary>One result set. Types holds T-SQL type names: int, bigint, float, bit, datetime, uniqueidentifier, nvarchar.</summary>
    public sealed class ResultSet
    {
        public List<string> Names = new List<string>();
        public List<string> Types = new List<string>();
        /// <summary>Values: null, int, long, double, bool, DateTime, Guid or string, as Types says.</summary>
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>What a batch or a procedure call produced, in order.</summary>
    public sealed class BatchResult
    {
        /// <summary>Each item is a ResultSet, or an int: the rows a DML statement touched.</summary>
        public List<object> Items = new List<object>();
        /// <summary>The procedure's RETURN value (null for a plain batch).</summary>
        public int? ReturnStatus;
        /// <summary>Output parameters of a procedure call, by name with '@'.</summary>
        public Dictionary<string, object> Outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The error that stopped the batch, after the items above; null on success.</summary>
        public TSqlException Error;
    }

    /// <summary>An error worded as SQL Server words it.</summary>
    public sealed class TSqlException : Exception
    {
        public readonly int Number;
        public TSqlException(int number, string message) : base(message) { Number = number; }
    }
}
