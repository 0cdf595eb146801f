/*
 * Carries an admin-layer error and, optionally, the database query involved. The query is stored
 * in the inherited Data dictionary under a fixed key, and DbQuery reads it back; DbQuery is null
 * when no query was given.
 */
using System;
using System.Resources;
using System.Runtime.Serialization;

namespace Evvilix.Sys.Lib.Data.Admin
{
    public class AdminException : ApplicationException
    {
        private const string DbQueryName = "DbQuery";
        public string DbQuery => (string)Data[DbQueryName];

        public AdminException(string message) : base(message)
        {
        }

        public AdminException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public AdminException(string message, string query) : base(message)
        {
            Data[DbQueryName] = query;
        }

        public AdminException(string message, string query, Exception innerException) : base(message, innerException)
        {
            Data[DbQueryName] = query;
        }

        public AdminException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

}
