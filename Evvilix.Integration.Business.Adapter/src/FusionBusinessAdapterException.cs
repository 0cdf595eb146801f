/*
 * Declares the adapter's exception types on top of FusionAdapterException, each passing a fixed
 * numeric code to the base: 256 for connection errors, 288 for the two parameter types and 272 for
 * query errors. Only DatabaseConnectionException lets the caller choose the code. Some
 * constructors build their message from ErrorMessages resource strings, looked up with the culture
 * set on ErrorMessages. Each type keeps a SerializationInfo constructor so it can be rebuilt when
 * deserialized.
 */
using System;
using System.Runtime.Serialization;
using Evvilix.Fusion.Lib;

namespace Evvilix.Integration.Business.Adapter
{
    [Serializable()]
    public class DatabaseConnectionException : FusionAdapterException
    {
        public DatabaseConnectionException(String message)
            : base(message, 256)
        { }

        public DatabaseConnectionException(String message, Int32 code)
            : base(message, code)
        { }

        public DatabaseConnectionException(String message, Exception innerException)
            : base(message, 256, innerException) { }

        public DatabaseConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class ParameterException : FusionAdapterException
    {
        /// <summary>
        /// Appends the parameter name in brackets, so "Bad value" with "qty" becomes "Bad value
        /// [qty]".
        /// </summary>
        public ParameterException(String message, String paramName)
            : base(message + " [" + paramName + "]", 288) { }

        public ParameterException(String message, Exception innerException)
            : base(message, 288, innerException) { }

        public ParameterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class ParameterNullException : FusionAdapterException
    {

        /// <summary>
        /// Fills the MissingOrInvalidParam format with the name and expectedType.ToString(); a null
        /// expectedType throws NullReferenceException.
        /// </summary>
        public ParameterNullException(String paramName, Type expectedType)
            : base(string.Format(ErrorMessages.MissingOrInvalidParam, paramName, expectedType.ToString()), 288) { }

        public ParameterNullException(String message)
            : base(message, 288) { }

        public ParameterNullException(String message, Exception innerException)
            : base(message, 288, innerException) { }

        public ParameterNullException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class QueryExecutionException : FusionAdapterException
    {
        public QueryExecutionException(String message)
            : base(message, 272) { }

        /// <summary>
        /// A null error still formats, with a null argument, and the SqlException is kept as the
        /// inner exception.
        /// </summary>
        public QueryExecutionException(System.Data.SqlClient.SqlException error)
            : base(string.Format(ErrorMessages.DatabaseErrorOccurred, error?.Message), 272, error) { }

        public QueryExecutionException(String message, Exception innerException)
            : base(message, 272, innerException) { }

        public QueryExecutionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
