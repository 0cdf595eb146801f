using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

using System.Windows.Forms;

using System.Data.SqlClient;
using System.Reflection;
using System.Data;
using System.Threading;
using Microsoft.Win32;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Convert;

using System.Text.RegularExpressions;

namespace Evvilix.Installation
{
	public delegate void InstallerStatusEventHandler(object sender, EventArgs e);

	public enum ControlState
	{
		None,
		Active,
		Inactive,
		Refresh
	}
	public enum InstallState
	{
		InProgress,
		FinishedOk,
		FinishedError
	}

	/// <summary>
	/// Selects which destination columns BeginConvert overwrites. The values are implicit: None=0,
	/// LoginId=1, Password=2, All=3, so All passes the bitwise AND test for both LoginId and
	/// Password.
	/// </summary>
	public enum WebUserColumns
	{
		None,
		LoginId,
		Password,
		All
	}

	public class Convertor : IDisposable
    {
        #region Constants
		private const double PROGRESS_MAX_VALUE = 100;
		private const double PROGRESS_MIN_VALUE = 0;

		#endregion

		#region Members

		/// <summary>
		/// Holds the whole installation log in memory until DumpLog reads it back; LogMessage and
		/// LogException are the only methods that write to it.
		/// </summary>
		private readonly MemoryWriter _LogWriter;
		/// <summary>
		/// Progress percentage, kept within 0..100 by the _SetStatus overloads that take a value.
		/// </summary>
		private double _dInstallProgress;
		private string _strInstallStatus;
		

        /// <summary>
        /// Destination transaction opened by BeginConvert and ended only by CommitConvert or
        /// DiscardConvert; it is null until the first conversion.
        /// </summary>
        private SqlTransaction _ConvertTransaction = null;

		#region Source
        private SqlConnection _SourceConnection = null;
		private bool			_bSrcIntegrated  = true;
		private string			_strSrcServer;
        private string			_strSrcDatabase;
        private string          _strSrcTableOwner;
		private string			_strSrcUsername  = "sa";
		private string			_strSrcPassword;
		#endregion

		#region Destination
		private SqlConnection	_DestinationConnection = null;
		private bool			_bDstIntegrated	 = true;
		private string			_strDstServer;
		private string			_strDstDatabase;
		private string			_strDstTableOwner;
		private string			_strDstUsername = "sa";
		private string			_strDstPassword;
		#endregion

		private bool _disposed = false;

		#endregion

        #region Events
		public event InstallerStatusEventHandler StatusChanged;
		#endregion

		#region Construction/Destruction
		public void Dispose()
		{
			Dispose( true );
		}
		/// <summary>
		/// Both cached connections are disposed only on an explicit Dispose call. When called from
		/// the finalizer (disposing false), it only marks the object disposed, because other
		/// managed objects may already have been finalized.
		/// </summary>
		private void Dispose( bool disposing )
		{
			if ( !_disposed )
			{
				if ( disposing )
				{					
					Utilities.DisposeObject( _SourceConnection );
					Utilities.DisposeObject( _DestinationConnection );

				}
				_disposed = true;
			}
		}
		~Convertor()
		{
			Dispose( false );
			GC.SuppressFinalize( this );
		}
		public Convertor()
		{
			_LogWriter = new MemoryWriter( 4096000 );			
		    // The default is All, so BeginConvert copies both the login id and the password unless
		    // this is changed.
		    WebUserColumns = WebUserColumns.All;
		}		
		#endregion

		#region Properties
		/// <summary>
		/// Retrieves the overall migration progress.
		/// </summary>
		[XmlIgnore]
		public int InstallProgress
		{
			// Convert.ToInt32 rounds the stored double to the nearest integer, with halves going
			// to the even neighbour, e.g. 12.5 becomes 12.
			get { return Convert.ToInt32( _dInstallProgress ); }
		}

		/// <summary>
		/// Retrieves the current installatio status message.
		/// </summary>
		[XmlIgnore]
		public string InstallStatus
		{
			get { return _strInstallStatus; }
		}

		[XmlIgnore]
		public FileVersionInfo SourceVersion
		{
			// Reports the file version of the assembly containing Convertor, reading it from the
			// file on disk at each access.
			get { return FileVersionInfo.GetVersionInfo( this.GetType().Assembly.Location ); }
		}
		/// <summary>
		/// Gets or sets the database server.
		/// </summary>
		public string DstServer
		{
			get { return _strDstServer; }
			set { _strDstServer = value; }
		}

		/// <summary>
		/// Gets or sets the database.
		/// </summary>
		public string DstDatabase
		{
			get { return _strDstDatabase; }
			set
			{
				// Setting the database also resets the table owner to the same name, so
				// DstTableOwner must be assigned after DstDatabase to keep a different owner.
				_strDstDatabase = value;
                _strDstTableOwner = value;
			}
        }

        /// <summary>
        /// Gets or sets the database table owner.
        /// </summary>
        public string DstTableOwner
        {
            get { return _strDstTableOwner; }
            set { _strDstTableOwner = value; }
        }

		/// <summary>
		/// Gets or sets username.
		/// </summary>
		public string DstUsername
		{
			get { return _strDstUsername; }
			set { _strDstUsername = value; }
		}

		/// <summary>
		/// Gets or sets password.
		/// </summary>
		public string DstPassword
		{
			get { return _strDstPassword; }
			set { _strDstPassword = value; }
		}

		/// <summary>
		/// Gets or sets Windows integrated security.
		/// </summary>
		public bool DstIntegrated
		{
			get { return _bDstIntegrated; }
			set { _bDstIntegrated = value; }
		}


		/// <summary>
		/// Gets or sets the database server.
		/// </summary>
		public string SrcServer
		{
			get { return _strSrcServer; }
			set { _strSrcServer = value; }
		}

		/// <summary>
		/// Gets or sets the database.
		/// </summary>
		public string SrcDatabase
		{
			get { return _strSrcDatabase; }
			set
			{
				_strSrcDatabase = value;
                // Derives the owner by deleting every case-insensitive occurrence of "escdata",
                // e.g. "Shopescdata" gives "Shop". A null database leaves the previous owner
                // untouched, and SrcTableOwner must be assigned afterwards to override the derived
                // owner.
                if ( _strSrcDatabase != null ) {
                     _strSrcTableOwner = Regex.Replace(_strSrcDatabase, "escdata", string.Empty, RegexOptions.IgnoreCase);
				}
			}
        }

        /// <summary>
        /// Gets or sets the database table owner.
        /// </summary>
        public string SrcTableOwner
        {
            get { return _strSrcTableOwner; }
            set { _strSrcTableOwner = value; }
        }

		/// <summary>
		/// Gets or sets username.
		/// </summary>
		public string SrcUsername
		{
			get { return _strSrcUsername; }
			set { _strSrcUsername = value; }
		}

		/// <summary>
		/// Gets or sets password.
		/// </summary>
		public string SrcPassword
		{
			get { return _strSrcPassword; }
			set { _strSrcPassword = value; }
		}

		/// <summary>
		/// Gets or sets Windows integrated security.
		/// </summary>
		public bool SrcIntegrated
		{
			get { return _bSrcIntegrated; }
			set { _bSrcIntegrated = value; }
		}

	    public WebUserColumns WebUserColumns { get; set; }

		#endregion

		#region Methods
		/// <summary>
		/// Checks for the basic installation prerequisites.
		/// Throws exception if any prerequisite check fails.
		/// </summary>
		public bool Prerequisites()
		{
			// Checking .NET version
			_SetStatus( "Checking .NET Framework version...", 50 );
			Thread.Sleep( 500 );
			// Throws only when every version component is at or below 1.1.4322 and the revision is
			// below 2032. The required and current versions are logged first so that DumpLog shows
			// them.
			if ( Environment.Version.Major  <= 1 && 
				 Environment.Version.Minor  <= 1 && 
				 Environment.Version.Build  <= 4322 && 
				 Environment.Version.Revision < 2032 )
			{
				string strErr = "Invalid .NET Framework version.\r\nRequired version 1.1.4322.2032 (.NET v1.1 SP1) or higher";
				LogMessage( strErr );
				LogMessage( "Current version {0}.{1}.{2}.{3}", Environment.Version.Major,
															 Environment.Version.Minor,
															 Environment.Version.Build,
															 Environment.Version.Revision );
				throw new InvalidVersionException( strErr );
			}
			_SetStatus( "Done", PROGRESS_MAX_VALUE );
			return true;
		}

		/// <summary>
		/// Appends a text to the in-memory installation log.
		/// Use DumpLog method to write down the log to disk.
		/// </summary>
		public void LogMessage( string message, params object[] args )
		{
			_LogWriter.WriteLine( message, args );
		}

		/// <summary>
		/// Appends an error message along with the exception details to the
		/// in-memory installation log.
		/// Use DumpLog method to write down the log to disk.
		/// </summary>
		public void LogException( string message, Exception ex )
		{
			// Nothing is logged when both arguments are null; a null message with an exception
			// still writes the exception block.
			if ( message != null || ex != null )
			{
				StringBuilder sbLog = new StringBuilder();
				sbLog.Append( message );

				if ( ex != null )
				{
					sbLog.Append( "\r\n------------------------------\r\n" );
					string strTab = string.Empty;

					// Walks the InnerException chain, writing Message, Source, Stack and Target
					// for each level. Each inner level is indented three more spaces, so the third
					// exception in the chain is prefixed with six spaces.
					do
					{
						sbLog.AppendFormat( CultureInfo.InvariantCulture, "{1}Message: {0}\r\n", ex.Message, strTab );
						sbLog.AppendFormat( CultureInfo.InvariantCulture, "{1}Source : {0}\r\n", ex.Source, strTab );
						sbLog.AppendFormat( CultureInfo.InvariantCulture, "{1}Stack  : {0}\r\n", ex.StackTrace, strTab );
						sbLog.AppendFormat( CultureInfo.InvariantCulture, "{1}Target : {0}\r\n", ex.TargetSite, strTab );

						if ( ex.InnerException != null )
						{
							sbLog.Append( "------- Inner Exception ------\r\n" );
							strTab = string.Format( CultureInfo.InvariantCulture, "{0}   ", strTab );
						}
					} while ( ( ex = ex.InnerException ) != null );

					sbLog.Append( "\r\n" );
				}

				if ( sbLog.Length > 0 )
				{
                    _LogWriter.WriteLine( sbLog.ToString() );
				}
			}
		}

		/// <summary>
		/// Writes the in-memory installation log to the specified path.
		/// </summary>
		public bool DumpLog( string path )
		{
			try
			{
				// Overwrites any existing file. Any failure, such as a bad path, is swallowed and
				// shown only by the false return.
				using ( StreamWriter file = new StreamWriter( path, false ) )
				{
					file.Write( _LogWriter.ToString() );
				}
				return true;
			}
			catch {}
			return false;
		}

		/// <summary>
		/// Returns the contents of the in-memory installation log.
		/// </summary>
		public string DumpLog()
		{
			return _LogWriter.ToString();
		}

		/// <summary>
		/// Tests whether the source database is reachable and accesible
		/// using the suppplied credentials.
		/// </summary>
		public bool TestSourceConnection()
		{
			SqlConnection cnTest = null;
			try
			{
				_SetStatus( "Opening connection..." );
				// Passing true drops any cached source connection and opens a new one, so the test
				// reflects the current property values; the new connection stays in
				// _SourceConnection for later use.
				cnTest = _GetSourceConnection( true );
				_SetStatus( "Connected." );
			}
			catch ( Exception ex )
			{
				LogException( "Connection failed.", ex );
				_SetStatus( "Connection failed." );
				return false;
			}
            try
            {
                _SetStatus("Testing database...");
                // Succeeds only when the owner's WebUser table exists and has at least one row. An
                // empty table returns false, and a missing table is logged as a test failure.
                SqlCommand cmd = new SqlCommand("SELECT count(*) FROM [" + _EscapeOwner(_strSrcTableOwner) + "].WebUser", cnTest);
                object count = cmd.ExecuteScalar();
                if ((int)count > 0)
                {
                    _SetStatus("Database OK.");
                    return true;
                }
                _SetStatus("Webuser table contains no data.");
            }
            catch (Exception ex)
            {
                _SetStatus("Test failed. ");
                LogException("Test failed.", ex);
            }
			return false;
		}

		/// <summary>
		/// Tests whether the destination database is reachable and accesible
		/// using the suppplied credentials.
		/// </summary>
		public bool TestDestinationConnection()
		{
			SqlConnection cnTest = null;
			try
			{
				_SetStatus( "Opening connection..." );
				// Forces a fresh destination connection in the same way and keeps it cached in
				// _DestinationConnection.
				cnTest = _GetDestinationConnection( true );
				_SetStatus( "Connected." );
			}
			catch ( Exception ex )
			{
				LogException( "Connection failed.", ex );
				_SetStatus( "Connection failed." );
				return false;
			}
            try
            {
                _SetStatus("Testing database...");
                SqlCommand cmd = new SqlCommand("SELECT count(*) FROM [" + _EscapeOwner(_strDstTableOwner) + "].WebUser", cnTest);
                object count = cmd.ExecuteScalar();
                if ((int)count > 0)
                {
                    _SetStatus("Database OK.");
                    return true;
                }
                _SetStatus("Webuser table contains no data.");
            }
            catch (Exception ex)
            {
                _SetStatus("Test failed. ");
                LogException("Test failed.", ex);
            }
			return false;
		}

		/// <summary>
		/// Starts migration. The login credentials of the source database are copied
		/// to the matching web users of the destination database inside a transaction.
		/// </summary>
		public int BeginConvert()
		{
			_SetStatus( "Retrieving data from source database");

			int iRowCount = 0;
			SqlDataReader rdReader = null;
			// Passing false reuses connections that are still open, such as those opened by the
			// Test methods; closed or missing connections are reopened.
			SqlConnection cnSource = _GetSourceConnection( false );
			SqlConnection cnDestination = _GetDestinationConnection( false );

			try
			{
                SqlCommand cmdCountAll = new SqlCommand("SELECT Count(*) FROM [" + _EscapeOwner(_strSrcTableOwner) + "].WebUser", cnSource);
                // The total number of source rows is used only as the divisor for per-row
                // progress.
                int iTotalRows = (int)cmdCountAll.ExecuteScalar(); int iCurrRow = 0;

				#pragma warning disable 54
				// Every destination read and update below is enlisted in this transaction. Nothing
				// is committed here, so the caller decides afterwards through CommitConvert or
				// DiscardConvert.
				_ConvertTransaction = cnDestination.BeginTransaction();
				#pragma warning restore

				// Replicate Webuser (Login Credentials)
                SqlCommand cmdSelectWebUser = new SqlCommand("SELECT ActorNo, LogonId, Password FROM [" + _EscapeOwner(_strSrcTableOwner) + "].WebUser", cnSource);
                // The source reader stays open for the whole loop; this works because all
                // destination commands run on the separate destination connection.
                rdReader = cmdSelectWebUser.ExecuteReader();
                while ( rdReader.Read() )
				{
					// Integer progress from the zero-based row index, e.g. the 11th of 50 rows
					// gives 10*100/50 = 20; the increment happens after the value is used.
					_SetStatus( "Importing users...\n" + iRowCount + " rows replicated", (iCurrRow++*100 / iTotalRows) );
					
					int iWebUserNo = 0;
					int iActorNo = ObjectExtension.Convert<int>( rdReader["ActorNo"], 0, null );
					string strLoginId = ObjectExtension.Convert<string>( rdReader["LogonId"], null, null );
					string strPassword = ObjectExtension.Convert<string>( rdReader["Password"], null, null );
					SqlDataReader rdWebUser = null;

					// Skips a source row with a null or empty LogonId only when LoginId is among
					// the columns to copy; with Password alone, every row proceeds.
					if ( ((this.WebUserColumns & WebUserColumns.LoginId)==WebUserColumns.LoginId && string.IsNullOrEmpty(strLoginId)) == false ) 
					{
						try
						{
							// ActorNo is the match key. Only the first returned row's WebUserNo is
							// read; with no match, iWebUserNo stays 0 and the update below is
							// skipped.
							SqlCommand cmdFetchWebUser = new SqlCommand( "SELECT WebUserNo, LoginId, Password FROM [" + _EscapeOwner( _strDstTableOwner ) + "].WebUser WHERE ActorNo=" + iActorNo, cnDestination, _ConvertTransaction );
							rdWebUser = cmdFetchWebUser.ExecuteReader();
							if ( rdWebUser.HasRows && rdWebUser.Read() )
							{
								iWebUserNo = ObjectExtension.Convert<int>( rdWebUser["WebUserNo"], 0, null );
							}
						}
						catch ( Exception ex )
						{
							LogException( "Unexpected error while fetching data from destination database", ex );
							// A failed lookup skips just this user; the finally block still closes
							// the reader before the loop continues.
							continue;
						}
						finally
						{
							// The destination reader must be closed before the UPDATE below,
							// because SqlClient rejects a new command on a connection with an open
							// reader, and this connection string does not enable multiple active
							// result sets.
							if ( rdWebUser != null )
								rdWebUser.Close();
						}

						if ( iWebUserNo > 0 )
						{
							SqlCommand cmdUpdateWebUser = new SqlCommand( string.Empty, cnDestination, _ConvertTransaction );
							StringBuilder sbUpdateWebUser = new StringBuilder();

							// Builds SET assignments only for the selected columns, passing the
							// values as parameters; the owner is bracket-escaped like every other
							// statement here.
							sbUpdateWebUser.AppendFormat( "UPDATE [{0}].WebUser SET ", _EscapeOwner( _strDstTableOwner ) );
							if ( (this.WebUserColumns & WebUserColumns.LoginId) == WebUserColumns.LoginId ) 
							{
								sbUpdateWebUser.Append( "LoginId=@LoginId," );
								cmdUpdateWebUser.Parameters.AddWithValue( "@LoginId", strLoginId );
							}

							if ( (this.WebUserColumns & WebUserColumns.Password) == WebUserColumns.Password ) 
							{
								sbUpdateWebUser.Append( "Password=@Password," );
								cmdUpdateWebUser.Parameters.AddWithValue( "@Password", strPassword );
							}

							// Drops the comma left after the last assignment, e.g. "SET
							// LoginId=@LoginId,Password=@Password," loses its final comma.
							sbUpdateWebUser.Remove( sbUpdateWebUser.Length-1 , 1 );
							sbUpdateWebUser.AppendFormat(" WHERE WebUserNo = {0}", iWebUserNo );
							cmdUpdateWebUser.CommandText = sbUpdateWebUser.ToString();

							try 
							{
								// Only updates that report an affected row count toward iRowCount.
								// Failures are logged, and the loop carries on inside the
								// still-open transaction.
								if (cmdUpdateWebUser.ExecuteNonQuery() > 0) 
								{
									LogMessage("WebUser #{0} updated successfully.", iWebUserNo, iActorNo);
									iRowCount++;
								}
								else 
								{
									LogMessage("WebUser #{0} update failed.", iWebUserNo);
								}
							}
							catch ( Exception ex )
							{
								LogException("WebUser #" + iWebUserNo + " update failed.", ex);
							}
						}
					}
				}
			}
			finally
			{
				// The source reader is closed even when the count, transaction or read steps
				// throw, and the exception still propagates to the caller.
				if ( rdReader != null )
					rdReader.Close();
			}

			// The row count passes through the progress clamp, so 250 updated rows shows 100 and
			// zero rows shows 0.
			_SetStatus( string.Format( "Done. {0} rows replicated", iRowCount ), iRowCount );
			return iRowCount;
		}

		/// <summary>
		/// Commits conversion changes.
		/// </summary>
		public void CommitConvert()
		{
			// Does nothing when no conversion has started. A failed commit is only logged, so
			// callers see no exception.
			if ( _ConvertTransaction != null )
			{
				try
				{
					_SetStatus( "Committing changes..." );
					_ConvertTransaction.Commit();
					_SetStatus( "Changes committed." );
				}
				catch ( Exception ex )
				{
					LogException( "Committing failed.", ex );
				}
			}
		}

		/// <summary>
		/// Discards conversion changes.
		/// </summary>
		public void DiscardConvert()
		{
			// Does nothing when no conversion has started. A failed rollback is only logged and
			// not rethrown.
			if ( _ConvertTransaction != null )
			{
				try
				{
					_SetStatus( "Discarding changes..." );
					_ConvertTransaction.Rollback();
					_SetStatus( "Changes discarded." );
				}
				catch ( Exception ex )
				{
					LogException( "Discard failed.", ex );
				}
			}
		}

		/// <summary>
		/// Clamps progress to 0..100, stores both values, then raises StatusChanged with null
		/// EventArgs; handlers read InstallStatus and InstallProgress from the sender.
		/// </summary>
		private void _SetStatus( string status, double progress )
		{
			if ( progress > PROGRESS_MAX_VALUE )
				progress = PROGRESS_MAX_VALUE;
			else if ( progress < PROGRESS_MIN_VALUE )
				progress = PROGRESS_MIN_VALUE;

			_dInstallProgress = progress;

			_strInstallStatus = status;
			if ( this.StatusChanged != null ) {
				this.StatusChanged( this, null );
			}
		}
		
		/// <summary>
		/// Updates only the message; progress keeps its last value.
		/// </summary>
		private void _SetStatus( string status )
		{
			_strInstallStatus = status;
			if ( this.StatusChanged != null ) {
				this.StatusChanged( this, null );
			}
		}

		/// <summary>
		/// Updates only progress; the message keeps its last value.
		/// </summary>
		private void _SetStatus( double progress )
		{
			if ( progress > PROGRESS_MAX_VALUE )
				progress = PROGRESS_MAX_VALUE;
			else if ( progress < PROGRESS_MIN_VALUE )
				progress = PROGRESS_MIN_VALUE;

			_dInstallProgress = progress;

			if ( this.StatusChanged != null ) {
				this.StatusChanged( this, null );
			}
		}

		/// <summary>
		/// Doubles every closing bracket so the owner name stays inside the [..] identifier it is
		/// placed in, e.g. a]b becomes a]]b.
		/// </summary>
		private static string _EscapeOwner( string owner )
		{
			return owner == null ? null : owner.Replace( "]", "]]" );
		}
        
		private SqlConnection _GetSourceConnection( bool forced )
		{
			if ( _SourceConnection != null )
			{
				// A forced call, or a cached connection that is not Open, disposes and replaces
				// the connection; otherwise the cached one is returned unchanged.
				if ( forced || _SourceConnection.State != ConnectionState.Open )
				{
					Utilities.DisposeObject( _SourceConnection );
					_SourceConnection = null;
				}
			}
			if ( _SourceConnection == null )
			{
				// Uses Windows authentication when _bSrcIntegrated is set, otherwise the SQL login
				// fields; connection attempts give up after 15 seconds.
				string strConnect = "Server=" + _strSrcServer 
                                  + "; Database=" + _strSrcDatabase + "; Connect Timeout=15; ";

				if ( _bSrcIntegrated )
					strConnect += "Integrated Security=SSPI; ";
				else
					strConnect += "User ID=" + _strSrcUsername 
                                +  "; Password=" + _strSrcPassword;

				_SourceConnection = new SqlConnection( strConnect );
				_SourceConnection.Open();

				// Open normally throws on failure; this check turns any other non-open state into
				// an InvalidOperationException.
				if ( _SourceConnection.State != ConnectionState.Open )
					throw new InvalidOperationException( "Couldn't open the connection" );
			}
			return _SourceConnection;
		}


		private SqlConnection _GetDestinationConnection( bool forced )
		{
			if ( _DestinationConnection != null )
			{
				// Same caching rules as _GetSourceConnection. Replacing the destination connection
				// also disposes the connection that any open _ConvertTransaction was started on.
				if ( forced || _DestinationConnection.State != ConnectionState.Open )
				{
					Utilities.DisposeObject( _DestinationConnection );
					_DestinationConnection = null;
				}
			}
			if ( _DestinationConnection == null )
			{
				string strConnect = "Server=" + _strDstServer 
                                  + "; Database=" + _strDstDatabase + "; Connect Timeout=15; ";

				if ( _bDstIntegrated )
					strConnect += "Integrated Security=SSPI; ";
				else
					strConnect += "User ID=" + _strDstUsername 
                                + "; Password=" + _strDstPassword;

				_DestinationConnection = new SqlConnection( strConnect );
				_DestinationConnection.Open();

				if ( _DestinationConnection.State != ConnectionState.Open )
					throw new InvalidOperationException( "Couldn't open the connection" );
            }

			return _DestinationConnection;
		}

		#endregion
	}
}
