/*
 * Defines the adapter's exception types, each deriving from FusionAdapterException and passing a
 * fixed numeric code with the message. The codes are 4012 for general adapter errors, 256 for
 * connection problems, 288 for parameter errors and 272 for query failures. Each type keeps a
 * serialization constructor so that instances can be serialized together with their base state.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using Evvilix.Fusion.Lib;

namespace Evvilix.Integration.Global.Adapter
{
	[Serializable]
	public class GlobalAdapterException : FusionAdapterException
	{
		public GlobalAdapterException(string message) : base(message, 4012) { }
		/// <summary>
		/// The message is a composite format string; placeholders that refer to more arguments than
		/// are given make string.Format throw a FormatException.
		/// </summary>
		public GlobalAdapterException(string message, params object[] parameters) : base(string.Format(message, parameters), 4012) { }
		public GlobalAdapterException(string message, Exception innerException) : base(message, 4012, innerException) { }
		public GlobalAdapterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

    [Serializable]
    public class DatabaseConnectionException : FusionAdapterException
    {
        public DatabaseConnectionException(string message) : base(message, 256) { }
        /// <summary>
        /// This is the only constructor that lets the caller choose the code; the others fix it at
        /// 256.
        /// </summary>
        public DatabaseConnectionException(string message, int code) : base(message, code) { }
        public DatabaseConnectionException(string message, Exception innerException) : base(message, 256, innerException) { }
        public DatabaseConnectionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ParameterException : FusionAdapterException
    {
        /// <summary>
        /// The parameter name is appended in brackets, so "Invalid value" with "count" becomes
        /// "Invalid value [count]".
        /// </summary>
        public ParameterException(string message, string paramName) : base(message + " [" + paramName + "]", 288) { }
        public ParameterException(string message, Exception innerException) : base(message, 288, innerException) { }
        public ParameterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ParameterNullException : FusionAdapterException
    {
        /// <summary>
        /// Both parameter exception types use code 288, so the code alone does not tell null
        /// parameters from invalid ones.
        /// </summary>
        public ParameterNullException(string paramName, string expectedType) : base(string.Format(ErrorMessages.MissingOrInvalidParam, paramName, expectedType), 288) { }
        public ParameterNullException(string message) : base(message, 288) { }
        public ParameterNullException(string message, Exception innerException) : base(message, 288, innerException) { }
        public ParameterNullException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class QueryExecutionException : FusionAdapterException
    {
        public QueryExecutionException(string message) : base(message, 272) { }
        /// <summary>
        /// The null-conditional lets a null SqlException through; string.Format then inserts an
        /// empty string and the inner exception is null.
        /// </summary>
        public QueryExecutionException(SqlException error) : base(string.Format(ErrorMessages.DatabaseErrorOccurred, error?.Message), 272, error) { }
        public QueryExecutionException(string message, Exception innerException) : base(message, 272, innerException) { }
        public QueryExecutionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
