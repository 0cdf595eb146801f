/*
 * An exception that carries an optional integer error code along with its message, source and
 * inner exception.
 */
using System;
using Evvilix.Sys.Lib;

namespace Evvilix.eShop.Lib
{
    [Serializable]
    public class eShopException : Exception
    {
        /// <summary>
        /// Stays 0 unless one of the two constructors that take errorCode sets it; 0 is the "OK"
        /// code in eShopError's table.
        /// </summary>
        private readonly int _errorCode;

        public eShopException() {}

        public eShopException(string message) : base(message) {}

        public eShopException(string message, string source) : base(message)
        {
            // Sets the base Exception.Source instead of leaving its default.
            Source = source;
        }

        public eShopException(string message, string source, int errorCode) : base(message)
        {
            _errorCode = errorCode;
            // base contains _source
            Source = source;
        }

        public eShopException(string message, string source, Exception innerException) : base(message, innerException)
        {
            Source = source;
        }

        public eShopException(string message, int errorCode) : base(message)
        {
            _errorCode = errorCode;
        }

        public eShopException(string message, Exception innerException) : base(message, innerException) {}

        /// <summary>
        /// Read-only with no setter, so the code is fixed at construction.
        /// </summary>
        public int ErrorCode
        {
            get { return _errorCode; }
        }
    }
}
