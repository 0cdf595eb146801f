/*
 * Carries a DocsErrors code, stored as its integer value, and the name of the function that raised
 * it, alongside the message and optional inner exception; because the constructor is internal,
 * only this assembly can create one.
 */
using System;

namespace Evvilix.Sys.Lib.Docs
{
    public class DocsException : Exception
    {
        private readonly int m_nErrorCode;
        private readonly string m_strFunctionName;

        internal DocsException(DocsErrors errorCode, string message, string functionname, Exception innerException = null)
            : base(message, innerException)
        {
            m_nErrorCode = (int)errorCode;
            m_strFunctionName = functionname;
        }

        //Getters
        public int ErrorCode
        {
            get { return m_nErrorCode; }
        }
        public string FunctionName
        {
            get { return m_strFunctionName; }
        }
    }
}
