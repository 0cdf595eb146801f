/*
 * Collects errors as two parallel lists, a description and an exception per entry, with null in
 * the exception slot when only text was given. Every AddError overload adds to both lists, so they
 * stay the same length and Count, read from the exception list, equals the number of entries.
 * ErrorStrings and ErrorExceptions return new arrays on each read, so changing them does not
 * change the handler. The Latest properties return the last entry, or an empty string and null
 * when nothing has been recorded.
 */
using System;
using System.Collections;

namespace Evvilix.Sys.Lib.Error
{
    public class ErrorHandler
    {
        private ArrayList m_ArrErrorStrings = new ArrayList();
        private ArrayList m_ArrExceptions = new ArrayList();

        #region Constructor

        public ErrorHandler()
        {
        }

        #endregion

        #region Properties

        public string[] ErrorStrings
        {
            get { return (string[])m_ArrErrorStrings.ToArray(typeof(string)); }
        }

        public Exception[] ErrorExceptions
        {
            get { return (Exception[])m_ArrExceptions.ToArray(typeof(Exception)); }
        }

        /// <summary>
        /// Returns the LATEST error description
        /// </summary>
        public string LatestErrorString
        {
            get
            {
                if (m_ArrErrorStrings.Count == 0)
                    return "";

                return (string)m_ArrErrorStrings[m_ArrErrorStrings.Count - 1];
            }
        }

        /// <summary>
        /// Returns the LATEST error exception
        /// </summary>
        public Exception LatestErrorException
        {
            get
            {
                if (m_ArrExceptions.Count == 0)
                    return null;

                return (Exception)m_ArrExceptions[m_ArrExceptions.Count - 1];
            }
        }

        public int Count
        {
            get { return m_ArrExceptions.Count; }
        }
        #endregion

        #region Methods

        public void AddError(string description)
        {
            m_ArrErrorStrings.Add(description);
            m_ArrExceptions.Add(null);
        }

        public void AddError(string description, Exception theInnerException)
        {
            m_ArrErrorStrings.Add(description);
            m_ArrExceptions.Add(theInnerException);
        }
        
        public void AddError(Exception err)
        {
            // A null err throws at err.Message before either list changes, so the two lists stay
            // aligned.
            m_ArrErrorStrings.Add(err.Message);
            m_ArrExceptions.Add(err);
        }

        public void Clear()
        {
            m_ArrErrorStrings.Clear();
            m_ArrExceptions.Clear();
        }

        #endregion
    }
}
