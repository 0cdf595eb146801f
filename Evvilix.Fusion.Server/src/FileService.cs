/*
 * Serves a document store through the Fusion messaging layer. Each registered method reads its
 * parameters from the request body and opens a repository under a Docs folder beside the process's
 * working directory. It then writes results, or an error code and message, into the response.
 * Repositories come from FetchRepository, which prefers a copy cached in the session under "Rep."
 * plus the name; CreateRepository fills that cache and DeleteRepository clears it. Fileareas
 * inside a repository hold file items. GetFileList returns a filtered metadata table, while
 * GetFiles and PutFiles move file contents as attachments, and SetItemProperties and
 * GetItemProperties copy item metadata between attachments and items.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Docs;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Fusion.Lib;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using System.Data;

#endregion

namespace Evvilix.Fusion.Server
{
	#region FileService

	/// <summary>
	/// Every handler has the same four-parameter shape so it can be passed to AddMethod as a
	/// lambda. On failure a handler writes a negative ErrorCode plus a message and returns early.
	/// The codes used here are -1 for a missing parameter, -1002 for a missing body, -1007 for a
	/// missing role, -1009 for a create or write failure, -1010 for an open failure and -1011 for a
	/// delete or save failure.
	/// </summary>
	public class FileService : AdapterService
	{
		/// <summary>
		/// Captured once at construction, so a later change of the working directory does not move
		/// the store.
		/// </summary>
		private readonly string m_currentDir;
		/// <summary>
		/// Root folder of all repositories. It is built with a backslash separator, e.g. a working
		/// directory of C:\srv gives C:\srv\Docs. Every DocsContext call and FetchRepository
		/// resolves repository names against it.
		/// </summary>
		private readonly string m_path;

		/// <summary>
		/// Registers each handler under its message name. Where the second argument is null, the
		/// handler itself checks session roles before doing any work. That applies to
		/// CreateRepository, CreateFilearea, GetFileList, GetFiles, PutFiles and DeleteFiles.
		/// </summary>
		public FileService( IFusionServer server )
			: base( "Fusion.Files", server )
		{
			m_currentDir = Directory.GetCurrentDirectory();
			m_path = string.Format( @"{0}\Docs", m_currentDir );

			// No security for CreateRepo
			AddMethod( "CreateRepository", null, null,
				( request, response, adapterService, session ) => CreateRepository( request, response, adapterService, session ), false );

			// Methods registered with a role string here do no IsInRole check in their own bodies.
			AddMethod( "SaveRepository", "Administrator", typeof( IMessageBody ),
				( request, response, adapterService, session ) => SaveRepository( request, response, adapterService, session ), true );
			AddMethod( "GetRepositoryInfo", "DocsReader", typeof( IMessageBody ),
				( request, response, adapterService, session ) => GetRepositoryInfo( request, response, adapterService, session ), true );
			AddMethod( "DeleteRepository", "DocsWriter", typeof( IMessageBody ),
				( request, response, adapterService, session ) => DeleteRepository( request, response, adapterService, session ), true );

			// No security for CreateFiles
			AddMethod( "CreateFilearea", null, null,
				( request, response, adapterService, session ) => CreateFilearea( request, response, adapterService, session ), true );
			AddMethod( "DeleteFilearea", "DocsWriter", typeof( IMessageBody ),
				( request, response, adapterService, session ) => DeleteFilearea( request, response, adapterService, session ), true );
			AddMethod( "GetFileList", null, typeof( IMessageBody ),
				( request, response, adapterService, session ) => GetFileList( request, response, adapterService, session ), true );
			AddMethod( "GetFiles", null, typeof( IMessageBody ),
				( request, response, adapterService, session ) => GetFiles( request, response, adapterService, session ), true );
			AddMethod( "PutFiles", null, typeof( IMessageBody ),
				( request, response, adapterService, session ) => PutFiles( request, response, adapterService, session ), true );
			AddMethod( "DeleteFiles", null, null,
				( request, response, adapterService, session ) => DeleteFiles( request, response, adapterService, session ), true );
			AddMethod( "GetAllRepositories", "Administrator", null,
				( request, response, adapterService, session ) => GetAllRepositories( request, response, adapterService, session ), true );
		}

		/// <summary>
		/// Updates the CreatedBy and Description of an existing repository and persists them with
		/// Save. All three body fields are read before any validation, so a missing body makes the
		/// indexer calls run before the checks.
		/// </summary>
		private void SaveRepository( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			string repositoryName = request.Body[ "repository" ] as string;
			string createdBy = request.Body[ "createdby" ] as string;
			string description = request.Body[ "description" ] as string;
			if ( string.IsNullOrEmpty( repositoryName ) )
			{
				string errmsg = string.Format( "Repository must be privided in SaveRepository. Saving aborted!" );
				Logging.Log( LogContent.Server, errmsg , Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorMessage = errmsg;
					response.Head.ErrorCode = -1;
				}
				return;
			}
			// Only null is rejected here, so an empty string is accepted and overwrites the stored
			// value with an empty one.
			if ( createdBy == null || description == null )
			{
				string errmsg = string.Format( "CreatedBy or Description must be provided in message. Saving aborted!" );
				Logging.Log( LogContent.Server, errmsg, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorMessage = errmsg;
					response.Head.ErrorCode = -1;
				}
				return;
			}
			// FetchRepository can throw on an unknown or invalid name; that exception is not
			// caught in this method. The null check only covers a null result.
			Repository repository = FetchRepository( repositoryName, session );
			if ( repository == null )
			{
				string errmsg = string.Format( "Cant find repository: " + repositoryName + ". Saving aborted!" );
				Logging.Log( LogContent.Server, errmsg, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorMessage = errmsg;
					response.Head.ErrorCode = -1;
				}
				return;
			}
			repository.CreatedBy = createdBy;
			repository.Description = description;
			repository.Save();
			// The success flag is set only after Save returned without throwing.
			response.Body["success"] = true;
		}

		/// <summary>
		/// Returns whatever DocsContext builds for the whole Docs root under "RepositoryTable"; no
		/// filtering by session or role happens here.
		/// </summary>
		private void GetAllRepositories ( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			var result = DocsContext.GetAllRepositories( m_path );
			response.Body[ "RepositoryTable" ] = result;
		}

		/// <summary>
		/// Creates a new repository folder under m_path and caches the result in the session. It
		/// runs in this order: body check, Administrator role check, name check, creation of the
		/// Docs root if absent, and finally the repository creation itself. Each step returns on
		/// failure, so nothing is cached unless every step succeeded.
		/// </summary>
		private void CreateRepository( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			if ( request.Body == null )
			{
				if ( response != null )
				{
					response.Head.ErrorMessage = "Missing Message Body in GetFiles";
					response.Head.ErrorCode = -1002;
				}
				return;
			}
			// Role is checked in code because the registration passed no role for this method.
			if ( !session.IsInRole( "Administrator" ) )
			{
				if ( response != null )
				{
					response.Head.ErrorMessage = "You must be Administrator to create Repository";
					response.Head.ErrorCode = -1007;
				}
				return;
			}

			string repositoryName = request.Body[ "repository" ] as string;
			string description = request.Body[ "description" ] as string;
			string createdBy = request.Body[ "createdby" ] as string;

			if ( string.IsNullOrEmpty( repositoryName ) )
			{
				string errmsg = string.Format( "Missing [repository] of repository in CreateRepository method" );
				Logging.Log( LogContent.Server, errmsg, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorMessage = errmsg;
					response.Head.ErrorCode = -1;
				}
				return;
			}

			// The Docs root may not exist on first use, so it is created before DocsContext tries
			// to create a subfolder in it.
			if ( !Directory.Exists( m_path ) )
			{
				try
				{
					Directory.CreateDirectory( m_path );
				}
				catch ( Exception e )
				{
					string errmsg = string.Format( "Error creating directory {0} : {1}", m_path, e.Message );
					Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
					if ( response != null )
					{
						response.Head.ErrorMessage = errmsg;
						response.Head.ErrorCode = -1009;
					}
					return;
				}
			}

			Repository repository;
			try
			{
				// CheckName throws on ".", ".." or a name with invalid file-name characters. That
				// ArgumentException is caught below and reported as -1009 like any other creation
				// error.
				repository = DocsContext.CreateRepository( m_path, CheckName( repositoryName ), description, createdBy );
			}
			catch ( Exception e )
			{
				string errmsg = string.Format( "Error creating repository {0} : {1}", repositoryName, e.Message );
				Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorMessage = errmsg;
					response.Head.ErrorCode = -1009;
				}
				return;
			}

			// ErrorCode and ErrorMessage are reset explicitly so the response reports success.
			response.Head.ErrorCode = 0;
			response.Head.ErrorMessage = null;
			// Caches the new repository under the same key that FetchRepository reads, so later
			// calls in this session reuse this object instead of reopening it from disk.
			string repository_key = "Rep." + repositoryName;
			session[ repository_key ] = repository;
		}

		/// <summary>
		/// Returns the repository's own fields plus a "fileareas" table with one row per filearea:
		/// name, its two keep flags and its item count.
		/// </summary>
		private void GetRepositoryInfo( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			string repositoryName = request.Body[ "repository" ] as string;
			Repository repository;

			try
			{
				// Only opening is guarded; a null repository name reaches FetchRepository as
				// "Rep." plus an empty string for the cache key.
				repository = FetchRepository( repositoryName, session );
			}
			catch ( Exception e )
			{
				string errmsg = string.Format( "Could not Open Repository {0} : {1}", repositoryName, e.Message );
				Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorCode = -1010;
					response.Head.ErrorMessage = errmsg;
				}
				return;
			}

			response.Body[ "created" ] = repository.CreatedAsStr;
			response.Body[ "createdby" ] = repository.CreatedBy;
			response.Body[ "description" ] = repository.Description;
			response.Body[ "name" ] = repository.Name;
			// The column names and types here define the table clients read. Each row below must
			// fill them with matching types, e.g. filecount takes FileItems.Count as int.
			DataTable table = new DataTable( "fileareas" );
			table.Columns.Add( "name", typeof( string ) );
			table.Columns.Add( "keepdeleted", typeof( bool ) );
			table.Columns.Add( "keepversions", typeof( bool ) );
			table.Columns.Add( "filecount", typeof( int ) );
			// OpenFileareas is called before Fileareas is enumerated, so the rows reflect what
			// that call leaves in the collection.
			repository.OpenFileareas();
			foreach ( Filearea filearea in repository.Fileareas )
			{
				DataRow row = table.NewRow();
				row[ "name" ] = filearea.Name;
				row[ "keepdeleted" ] = filearea.KeepDeleted;
				row[ "keepversions" ] = filearea.KeepVersions;
				row[ "filecount" ] = filearea.FileItems.Count;
				table.Rows.Add( row );
			}
			response.Body[ "fileareas" ] = table;
		}

		/// <summary>
		/// Removes a repository folder through DocsContext and then drops its session cache entry.
		/// Errors are formatted by FusionTexts.SetError, which also fills the response.
		/// </summary>
		private void DeleteRepository( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			string repositoryName = request.Body[ "repository" ] as string;

			if ( string.IsNullOrEmpty( repositoryName ) )
			{
				// An empty or missing name stops here with the MissingParameter code; nothing is
				// deleted and the session is untouched.
				string errmsg = FusionTexts.SetError( response, FusionErrorCode.MissingParameter, "repository" );
				Logging.Log( LogContent.Server, errmsg );
				return;
			}

			try
			{
				DocsContext.DeleteRepository( m_path, CheckName( repositoryName ) );
			}
			catch ( Exception e )
			{
				string errmsg = FusionTexts.SetError( response, FusionErrorCode.Unknown, e.Message );
				Logging.Log( LogContent.Server, errmsg );
			}

			// Clearing the key makes a later FetchRepository in this session fall through to
			// DocsContext.OpenRepository instead of returning the cached object.
			string repository_key = "Rep." + repositoryName;
			session[ repository_key ] = null;
		}

		/// <summary>
		/// Adds a filearea to an existing repository after body and role checks. Administrator or
		/// DocsWriter is required.
		/// </summary>
		private void CreateFilearea( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			if ( request.Body == null )
			{
				if ( response != null )
				{
					response.Head.ErrorMessage = "Missing Message Body in GetFiles";
					response.Head.ErrorCode = -1002;
				}
				return;
			}
			if ( !session.IsInRole( "Administrator" ) && !session.IsInRole( "DocsWriter" ) )
			{
				if ( response != null )
				{
					response.Head.ErrorMessage = "You must be Administrator or DocsWriter to create Filearea";
					response.Head.ErrorCode = -1007;
				}
				return;
			}

			string repositoryName = request.Body[ "repository" ] as string;
			string fileareName = request.Body[ "filearea" ] as string;
			// A flag that is absent, or not boxed as a bool, becomes false through the as-cast and
			// the ?? fallback.
			bool keepVersions = request.Body[ "keepversions" ] as bool? ?? false;
			bool keepDeleted = request.Body[ "keepdeleted" ] as bool? ?? false;

			Repository repository;

			try
			{
				repository = FetchRepository( repositoryName, session );
			}
			catch ( Exception e )
			{
				string errmsg = string.Format( "Could not Open Repository {0} : {1}", repositoryName, e.Message );
				Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorCode = -1010;
					response.Head.ErrorMessage = errmsg;
				}
				return;
			}

			try
			{
				// The filearea name is validated by CheckName inside the same try, so an invalid
				// name is reported as -1009 "Could not Create Filearea".
				repository.CreateFilearea( CheckName( fileareName ), keepVersions, keepDeleted );
			}
			catch ( Exception e )
			{
				string errmsg = string.Format( "Could not Create Filearea {0} : {1}", fileareName, e.Message );
				Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorCode = -1009;
					response.Head.ErrorMessage = errmsg;
				}
				return;
			}

			response.Head.ErrorCode = 0;
			response.Head.ErrorMessage = null;
		}

		/// <summary>
		/// Removes a filearea if it exists. A filearea that does not exist is not an error: the
		/// call leaves the response untouched and returns.
		/// </summary>
		private void DeleteFilearea( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			string repositoryName = request.Body[ "repository" ] as string;
			string fileareName = request.Body[ "filearea" ] as string;

			Repository repository;

			try
			{
				repository = FetchRepository( repositoryName, session );
			}
			catch ( Exception e )
			{
				string errmsg = string.Format( "Could not Open Repository {0} : {1}", repositoryName, e.Message );
				Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorCode = -1010;
					response.Head.ErrorMessage = errmsg;
				}
				return;
			}

			try
			{
				// ExistsFilearea guards the delete, so a second delete request for the same name
				// does nothing and reports no error.
				if ( repository.ExistsFilearea( CheckName( fileareName ) ) )
					repository.DeleteFilearea( fileareName );
			}
			catch ( Exception e )
			{
				string errmsg = string.Format( "Could not delete filearea : {0} : {1}", fileareName, e.Message );
				Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorMessage = errmsg;
					response.Head.ErrorCode = -1011;
				}
			}
		}

		/// <summary>
		/// Builds a "FileList" DataTable of item metadata for one filearea. The filters come from
		/// optional body fields and are combined with AND: an item must pass every filter that was
		/// given. Inside a single list filter, matching any one value is enough. All list
		/// comparisons go through ContainsString, which ignores case.
		/// </summary>
		private void GetFileList( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			// Any of the three roles is enough. The response is used here without a null check,
			// unlike the later branches.
			if ( !session.IsInRole( "Administrator" ) && !session.IsInRole( "DocsWriter" ) && !session.IsInRole( "DocsReader" ) )
			{
				response.Head.ErrorMessage = "You must be Administrator, DocsWriter or DocsReader to list files of a filearea.";
				response.Head.ErrorCode = -1007;
				return;
			}

			string repositoryName = request.Body[ "repository" ] as string;
			string fileareName = request.Body[ "filearea" ] as string;

			if ( string.IsNullOrEmpty( repositoryName ) || string.IsNullOrEmpty( fileareName ) )
			{
				if ( response != null )
				{
					response.Head.ErrorMessage = "Missing Repository and/or Filearea";
					response.Head.ErrorCode = -1;
				}
				return;
			}

			Repository repository;
			Filearea filearea;

			try
			{
				repository = FetchRepository( repositoryName, session );
			}
			catch ( Exception e )
			{
				string errmsg = string.Format( "Could not Open Repository {0} : {1}", repositoryName, e.Message );
				Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorCode = -1010;
					response.Head.ErrorMessage = errmsg;
				}
				return;
			}

			// A filearea already loaded in the repository is reused; only when the lookup yields
			// null is it opened by its checked name.
			filearea = repository.Fileareas[ fileareName ] as Filearea;
			if ( filearea == null )
			{
				try
				{
					filearea = repository.OpenFilearea( CheckName( fileareName ) );
				}
				catch ( Exception e )
				{
					string errmsg = string.Format( "Could not Open Filearea : {0} : {1}", fileareName, e.Message );
					Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
					if ( response != null )
					{
						response.Head.ErrorMessage = errmsg;
						response.Head.ErrorCode = -1010;
					}
					return;
				}
			}

			DataTable table;
			int maxRecords;
			// Each array holds one optional filter parsed from the body. Null means the filter was
			// not given and lets every item through, e.g. no "doctypes" means any doctype is
			// accepted.
			string[] grs = null;
			string[] ss = null;
			string[] dts = null;
			string[] exts = null;
			string[] subj = null;
			string[] tx = null;
			int? st = null;

			table = new DataTable( "FileList" );
			table.Columns.Add( new DataColumn( "Name", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Size", typeof( int ) ) );
			table.Columns.Add( new DataColumn( "Extension", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "MimeType", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Width", typeof( int ) ) );
			table.Columns.Add( new DataColumn( "Height", typeof( int ) ) );
			table.Columns.Add( new DataColumn( "Title", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Subject", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "DocumentType", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "DocumentGroup", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Description", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Abstract", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Status", typeof( Int32 ) ) );
			table.Columns.Add( new DataColumn( "SeeAlso", typeof( string ) ) );

			// Extenden properties

			table.Columns.Add( new DataColumn( "Created", typeof( DateTime ) ) );
			table.Columns.Add( new DataColumn( "CreatedBy", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "LastUpdate", typeof( DateTime ) ) );
			table.Columns.Add( new DataColumn( "LastUpdateBy", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Version", typeof( int ) ) );
			table.Columns.Add( new DataColumn( "Cultures", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Author", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "ImageRef", typeof( string ) ) );

			// The direct (string) casts throw InvalidCastException if a client sends a non-string
			// value; that exception is not caught in this method. List fields accept both comma
			// and semicolon, e.g. "memo;letter,invoice" yields three entries.
			string grString = (string)request.Body[ "docgroups" ];
			if ( grString != null )
				grs = grString.Split( ',', ';' );
			string tsString = (string)request.Body[ "cultures" ];
			if ( tsString != null )
				ss = tsString.Split( ',', ';' );
			string dtString = (string)request.Body[ "doctypes" ];
			if ( dtString != null )
				dts = dtString.Split( ',', ';' );
			string extString = (string)request.Body[ "extensions" ];
			if ( extString != null )
				exts = extString.Split( ',', ';' );
			string sString = (string)request.Body[ "subjects" ];
			if ( sString != null )
				subj = sString.Split( ',', ';' );
			string txString = (string)request.Body[ "freetext" ];
			// Free text also splits on spaces, so "annual report" searches for "annual" or
			// "report" separately.
			if ( txString != null )
				tx = txString.Split( ' ', ',', ';' );
			// Status is converted to int and later compared for exact equality; a status of 0 is a
			// real filter and not "no filter".
			if ( request.Body[ "status" ] != null )
				st = ( request.Body[ "status" ] ).Convert<int>();

			IEnumerable fileItems;
			IEnumerable<FileItem> filteredFileItems;

			// Giving "names" narrows the search to the one item with exactly that key. If no item
			// has it, the array holds a null that the Where below removes, and the table stays
			// empty.
			string fnameString = (string)request.Body[ "names" ];
			if ( fnameString != null )
				fileItems = new FileItem[] { (FileItem)filearea.FileItems[ fnameString ] };
			else
				fileItems = filearea.FileItems;

			// A value not boxed as an int falls back to int.MaxValue, i.e. no limit.
			maxRecords = request.Body[ "maxrecords" ] as int? ?? int.MaxValue;

			// The query is lazy, so TakeWhile re-checks table.Rows.Count as the loop below adds
			// rows. For example, with maxrecords 2 the enumeration stops at the first item seen
			// after the second row was added. Items that fail a filter add no row and so do not
			// count toward the limit.
			filteredFileItems = fileItems.Cast<FileItem>()
				.TakeWhile( ( item )=> table.Rows.Count < maxRecords )
				.Where( item => item != null );
			foreach ( FileItem item in filteredFileItems )
			{
				// When docgroups are requested, an item with no Docgroup is excluded. The item's
				// own Docgroup may list several groups, and one shared group is enough.
				if ( grs != null && grs.Length != 0 )
				{
					bool found = false;
					if ( item.Docgroup != null )
					{
						string[] itemDocgroups = item.Docgroup.Split( ',', ';' );
						if ( itemDocgroups.Any( group => ContainsString( grs, group ) ) )
							found = true;
					}
					if ( !found ) continue;
				}
				// Unlike docgroups, an item with a null Cultures value passes this filter, because
				// the whole check is skipped for it.
				if ( ss != null && ss.Length != 0 && item.Cultures != null )
				{
					string[] itemCultures = item.Cultures.Split( ',', ';' );
					bool found = itemCultures.Any( c => ContainsString( ss, c ) ); ;
					if ( !found ) continue;
				}
				// check doctypes: if no list of doctypes are given, then all doctypes are accepted.
				if ( dts == null || dts.Length == 0 || ( item.Doctype != null && ContainsString( dts, item.Doctype ) ) )
				{
					// st is only non-null when "status" was supplied, so the cast happens only in
					// that case.
					if ( st == null || item.Status == (int)st )
					{
						if ( exts == null || exts.Length == 0 || ( item.Extension != null && ContainsString( exts, item.Extension ) ) )
						{
							// Subjects behave like docgroups: with a filter given, an item without
							// Subjects is dropped.
							if ( subj != null && subj.Length != 0 )
							{
								bool found = false;
								if ( item.Subjects != null )
								{
									string[] itemSubjects = item.Subjects.Split( ',', ';' );
									if ( itemSubjects.Any( c => ContainsString( subj, c ) ) )
										found = true;
								}
								if ( !found ) continue;
							}
							// A term matches if it occurs anywhere, ignoring case, in the name,
							// abstract, title, subjects, author or description. Fields are tried
							// in that order and the search stops at the first hit. Item.Name is
							// read without a null check, unlike the other fields.
							if ( tx != null && tx.Length != 0 )
							{
								// skip if no combination is found
								bool found = tx.Any( s => item.Name.IndexOf( s, StringComparison.OrdinalIgnoreCase ) != -1 );
								if ( !found && item.Abstract != null )
									found = tx.Any( s => item.Abstract.IndexOf( s, StringComparison.OrdinalIgnoreCase ) != -1 );
								if ( !found && item.Title != null )
									found = tx.Any( s => item.Title.IndexOf( s, StringComparison.OrdinalIgnoreCase ) != -1 );
								if ( !found && item.Subjects != null )
									found = tx.Any( s => item.Subjects.IndexOf( s, StringComparison.OrdinalIgnoreCase ) != -1 );
								if ( !found && item.Author != null )
									found = tx.Any( s => item.Author.IndexOf( s, StringComparison.OrdinalIgnoreCase ) != -1 );
								if ( !found && item.Description != null )
									found = tx.Any( s => item.Description.IndexOf( s, StringComparison.OrdinalIgnoreCase ) != -1 );
								if ( !found )
									continue;
							}
							// Column names in the table differ from some property names; for
							// example Subjects goes to "Subject" and Doctype to "DocumentType".
							DataRow row = table.NewRow();
							row[ "Name" ] = item.Name;
							row[ "Size" ] = item.Size;
							row[ "Extension" ] = item.Extension;
							row[ "MimeType" ] = item.MimeType;
							row[ "Width" ] = item.Width;
							row[ "Height" ] = item.Height;
							row[ "Title" ] = item.Title;
							row[ "Subject" ] = item.Subjects;
							row[ "DocumentType" ] = item.Doctype;
							row[ "DocumentGroup" ] = item.Docgroup;
							row[ "Description" ] = item.Description;
							row[ "Abstract" ] = item.Abstract;
							row[ "Status" ] = item.Status;
							row[ "SeeAlso" ] = item.SeeAlso;
							row[ "Created" ] = item.Created;
							row[ "CreatedBy" ] = item.CreatedBy;
							row[ "LastUpdate" ] = item.LastUpdate;
							row[ "LastUpdateBy" ] = item.LastUpdateBy;
							row[ "Version" ] = item.Version;
							row[ "Cultures" ] = item.Cultures;
							row[ "Author" ] = item.Author;
							row[ "ImageRef" ] = item.ImageRef;
							table.Rows.Add( row );
						}
					}
				}
			}
			if ( response != null )
			{
				if ( response.Body == null )
					response.Body = new MessageBody();
				// AcceptChanges marks every added row as Unchanged before the table is put in the
				// response body.
				table.AcceptChanges();
				response.Body[ "files" ] = table;
				response.Head.ErrorCode = 0;
				response.Head.ErrorMessage = null;
			}
		}
		/// <summary>
		/// Returns file contents as response attachments, one per item found, each named
		/// Name.Extension and carrying item metadata. There are three selection modes. A "files"
		/// value picks exact names. Without it, "filterbeginswith" picks items by name prefix, and
		/// with neither, every item in the filearea is returned.
		/// </summary>
		private void GetFiles( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			if ( !session.IsInRole( "Administrator" ) && !session.IsInRole( "DocsReader" ) && !session.IsInRole( "DocsWriter" ) )
			{
				if ( response != null )
				{
					response.Head.ErrorMessage = "You must be Administrator, DocsWriter or DocsReader to GetFiles";
					response.Head.ErrorCode = -1007;
				}
				return;
			}

			string repositoryName = request.Body[ "repository" ] as string;
			string fileareName = request.Body[ "filearea" ] as string;

			if ( string.IsNullOrEmpty( repositoryName ) || string.IsNullOrEmpty( fileareName ) )
			{
				if ( response != null )
				{
					response.Head.ErrorMessage = "Missing Repository and/or Filearea";
					response.Head.ErrorCode = -1;
				}
				return;
			}

			Repository repository;
			Filearea filearea;

			try
			{
				repository = FetchRepository( repositoryName, session );
			}
			catch ( Exception e )
			{
				string errmsg = string.Format( "Could not Open Repository {0} : {1}", repositoryName, e.Message );
				Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorCode = -1010;
					response.Head.ErrorMessage = errmsg;
				}
				return;
			}

			// Same reuse-or-open step as in GetFileList: only a filearea not yet loaded in the
			// repository is opened by its checked name.
			filearea = repository.Fileareas[ fileareName ] as Filearea;

			if ( filearea == null )
			{
				try
				{
					filearea = repository.OpenFilearea( CheckName( fileareName ) );
				}
				catch ( Exception e )
				{
					string errmsg = string.Format( "Could not Open Filearea : {0} : {1}", fileareName, e.Message );
					Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
					if ( response != null )
					{
						response.Head.ErrorMessage = errmsg;
						response.Head.ErrorCode = -1010;
					}
					return;
				}
			}

			ICollection fnames = null;

			// "files" may be a collection of names or one string separated by commas or
			// semicolons. Any other type leaves fnames null, so no attachments are built and the
			// call still reports success.
			if ( request.Body[ "files" ] != null )
			{
				if ( request.Body[ "files" ] is ICollection )
					fnames = (ICollection)request.Body[ "files" ];
				else if ( request.Body[ "files" ] is string )
				{
					string fnamesString = (string)request.Body[ "files" ];
					fnames = fnamesString.Split( ',', ';' );
				}
			}
			else if ( response != null && request.Body[ "files" ] == null )
			{
				// The prefix test uses IndexOf(...) == 0 with no StringComparison, so it follows
				// the current culture's rules and is case sensitive. For example, "inv" matches
				// "invoice2020" but not "Invoice".
				string filterbeginswith = request.Body[ "filterbeginswith" ] as string;
				if ( filterbeginswith != null )
				{
					response.Attachments = new MessageAttachments();
					foreach ( FileItem item in filearea.FileItems )
					{
						if ( item != null )
						{
							if ( item.Name.IndexOf( filterbeginswith ) == 0 )
							{
								// Attachment names join Name and Extension with a dot, e.g.
								// "invoice" and "pdf" give "invoice.pdf"; a null extension leaves
								// a trailing dot.
								string fileName = string.Format( "{0}.{1}", item.Name, item.Extension );
								FileAttachment attachment = new FileAttachment( fileName, item.Filepath );
								// Copies item metadata onto the attachment so the client receives
								// properties along with the file.
								GetItemProperties( attachment, item );
								response.Attachments.AddAttachment( attachment );
							}
						}
					}
				}
				else
				{
					response.Attachments = new MessageAttachments();
					foreach ( FileItem item in filearea.FileItems )
					{
						if ( item != null )
						{
							string fileName = string.Format( "{0}.{1}", item.Name, item.Extension );
							FileAttachment attachment = new FileAttachment( fileName, item.Filepath );
							GetItemProperties( attachment, item );
							response.Attachments.AddAttachment( attachment );
						}
					}
				}
			}

			// Requested names that match no item are skipped without error; the response then
			// holds only the found items.
			if ( fnames != null && fnames.Count > 0 && response != null )
			{
				response.Attachments = new MessageAttachments();

				foreach ( string fname in fnames )
				{
					// Lookup is by the item key, which is the name without extension, as PutFiles
					// stores it.
					FileItem item = filearea.FileItems[ fname ] as FileItem;
					if ( item != null )
					{
						string fileName = string.Format( "{0}.{1}", item.Name, item.Extension );
						FileAttachment attachment = new FileAttachment( fileName, item.Filepath );
						GetItemProperties( attachment, item );
						response.Attachments.AddAttachment( attachment );
					}
				}
			}

			if ( response != null )
			{
				response.Head.ErrorMessage = null;
				response.Head.ErrorCode = 0;
			}
		}

		/// <summary>
		/// Writes each request attachment into the filearea, creating missing items and then saving
		/// the filearea once. Afterwards it can broadcast the changed file paths. A failing
		/// attachment is logged and the loop moves on, so one bad file does not stop the rest. The
		/// response shows -1009 with the message of the last failure.
		/// </summary>
		private void PutFiles( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			if ( !session.IsInRole( "Administrator" ) && !session.IsInRole( "DocsWriter" ) )
			{
				if ( response != null )
				{
					response.Head.ErrorMessage = "You must be Administrator or DocsWriter to PutFiles";
					response.Head.ErrorCode = -1007;
				}
				return;
			}

			string repositoryName = request.Body[ "repository" ] as string;
			string fileareName = request.Body[ "filearea" ] as string;
			string updateIfLastUpdateBy = request.Body[ "updateiflastupdateby" ] as string;
			string lastUpdateBy = request.Body[ "lastupdateby" ] as string;
			// Request-level defaults: informChannel is true unless the client sends false, and
			// ignoreExisting is false unless sent. Both can be overridden per attachment where the
			// code reads it.
			bool informChannel = request.Body[ "informchannel" ] as bool? ?? true;
			bool ignoreExisting = request.Body[ "ignoreexisting" ] as bool? ?? false;
			Repository repository;
			Filearea filearea;
			ArrayList affectedFiles;
			ArrayList ignored;
			string error = null;

			if ( string.IsNullOrEmpty( repositoryName ) || string.IsNullOrEmpty( fileareName ) )
			{
				if ( response != null )
				{
					response.Head.ErrorMessage = "Missing Repository and/or Filearea";
					response.Head.ErrorCode = -1;
				}
				return;
			}
			try
			{
				repository = FetchRepository( repositoryName, session );
			}
			catch ( Exception e )
			{
				string errmsg = string.Format( "Could not Open Repository {0} : {1}", repositoryName, e.Message );
				Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorCode = -1010;
					response.Head.ErrorMessage = errmsg;
				}
				return;
			}

			filearea = repository.Fileareas[ fileareName ] as Filearea;

			if ( filearea == null )
			{
				try
				{
					filearea = repository.OpenFilearea( CheckName( fileareName ) );
				}
				catch ( Exception e )
				{
					string errmsg = string.Format( "Could not Open Filearea : {0} : {1}", fileareName, e.Message );
					Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
					if ( response != null )
					{
						response.Head.ErrorMessage = errmsg;
						response.Head.ErrorCode = -1010;
					}
					return;
				}
			}

			affectedFiles = null;
			ignored = null;
			if ( request.Attachments != null )
			{
				// Each attachment is processed inside its own try block, so an exception affects
				// only that file.
				for ( int index = 0; index < request.Attachments.AttachmentCount; index++ )
				{
					IAttachment attachment = request.Attachments[ index ];
					try
					{
						string filename = null;
						string extension = null;
						// The item key is the attachment's "name" property when present; otherwise
						// it is the attachment file name without extension. For example,
						// "plan.docx" with no "name" property gives "plan". The extension always
						// comes from attachment.Name and stays null when attachment.Name is null.
						if ( attachment.Name != null )
						{
							string nameString = attachment[ "name" ] as string;
							if ( !string.IsNullOrEmpty( nameString ) )
								filename = Utilities.SetString( nameString );
							else
								filename = Path.GetFileNameWithoutExtension( attachment.Name );
							extension = FileUtil.GetFileExtension( attachment.Name, false );
						}
						else
						{
							filename = Utilities.SetString( attachment[ "name" ] as string );
						}
						if ( filename != null )
						{
							// The return value is discarded; the call only throws for an invalid
							// name, which sends this attachment to the catch below.
							CheckName( filename );
							if ( extension != null && extension.IndexOfAny( Path.GetInvalidFileNameChars() ) >= 0 )
								throw new ArgumentException( string.Format( "Invalid extension: {0}", extension ) );
							// A per-attachment updateiflastupdateby overrides the request value;
							// an empty one falls back to it.
							string uilus = attachment[ "updateiflastupdateby" ] as string;
							if ( string.IsNullOrEmpty( uilus ) )
								uilus = updateIfLastUpdateBy;
							// The (bool) cast throws if the attachment holds a non-bool here; that
							// is caught below and counted as a write error.
							bool ifexists = ignoreExisting;
							object o = attachment[ "ignoreexisting" ];
							if ( o != null )
								ifexists = (bool)o;
							// A new item is created when none exists. For an existing item, it is
							// skipped and listed in "ignored" when ignoreexisting is set. It is
							// also skipped when the condition user is set and differs, ignoring
							// case, from the item's LastUpdateBy. New items ignore both
							// conditions.
							FileItem item = filearea.FileItems[ filename ] as FileItem;
							if ( item == null )
								item = filearea.NewFileItem( filename, extension );
							else if ( ifexists )
							{
								if ( ignored == null )
									ignored = new ArrayList();
								ignored.Add( attachment.Name );
								continue;
							}
							else if ( !string.IsNullOrEmpty( uilus ) )
							{
								if ( !string.Equals( item.LastUpdateBy, uilus, StringComparison.OrdinalIgnoreCase ) )
								{
									if ( ignored == null )
										ignored = new ArrayList();
									ignored.Add( attachment.Name );
									continue;
								}
							}
							if ( item != null )
							{
								if ( attachment.Content != null )
								{
									// Content is written according to its declared type; an
									// unlisted type writes nothing but the metadata below is still
									// applied.
									switch ( attachment.ContentType )
									{
										case AttachmentContentType.ByteArray:
											item.Write( (byte[])attachment.Content );
											break;
										case AttachmentContentType.String:
											item.Write( (string)attachment.Content );
											break;
										case AttachmentContentType.Stream:
											item.Write( (Stream)attachment.Content );
											// The stream is closed only when the Save flag is set
											// in ContentMode; otherwise it is left open after
											// writing.
											if ( ( attachment.ContentMode & AttachmentContentMode.Save ) == AttachmentContentMode.Save )
												( (Stream)attachment.Content ).Close();
											break;
										case AttachmentContentType.File:
											{
												var fatt = attachment.Content as string;
												if ( fatt != null && !string.IsNullOrEmpty( fatt ) )
													item.Write(fatt);
												break;
											}
									}
								}
								// The request-level lastupdateby is applied first;
								// SetItemProperties runs afterwards, so an attachment's own
								// "lastupdateby" overrides it.
								if ( !string.IsNullOrEmpty( lastUpdateBy ) )
								{
									item.LastUpdateBy = lastUpdateBy;
									if ( item.CreatedBy == null )
										item.CreatedBy = lastUpdateBy;
								}
								SetItemProperties( item, attachment );
								if ( affectedFiles == null )
									affectedFiles = new ArrayList();
								// Only items that reached this point count as affected; skipped
								// and failed attachments are left out of the broadcast.
								affectedFiles.Add( item.Filepath );
							}
						}
					}
					catch ( Exception e )
					{
						// Only the last error is kept, so with several failures the response
						// message names only the final one.
						error = string.Format( "Error writing file {0} : {1}", attachment.Name, e.Message );
						Logging.Log( LogContent.Server, error, e, Severity.Error );
					}
				}
			}
			// The filearea is saved even when no attachment succeeded. A save failure returns with
			// -1009 before any broadcast is sent.
			try
			{
				filearea.Save();
			}
			catch ( Exception e )
			{
				string errmsg = string.Format( "Error saving filearea {0} : {1}", filearea.Name, e.Message );
				Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorMessage = errmsg;
					response.Head.ErrorCode = -1009;
				}
				return;
			}

			// Listeners receive an Inform message addressed to @FileAreaChanged on this endpoint's
			// transporter, carrying the affected file paths and this session's id. If
			// informchannel is false, or nothing was written, no message goes out.
			if ( informChannel && affectedFiles != null )
			{
				MessageBody msgbody = new MessageBody();
				msgbody[ "Files" ] = affectedFiles;
				Message message = new Message( MessageType.Inform, msgbody,
					this.MyAddress, new Address( "@FileAreaChanged", this.MyAddress.Transporter ), "FileAreaChanged", session.SessionId );
				this.MyEndpoint.SendMessage( message );
			}
			if ( response != null )
			{
				response.Head.ErrorMessage = error;
				// The "ignored" names are returned only if the response already has a body; this
				// method does not create one.
				response.Head.ErrorCode = error == null ? 0 : -1009;
				if ( ignored != null && response.Body != null )
					response.Body[ "ignored" ] = ignored.ToArray( typeof( string ) );
			}
		}

		/// <summary>
		/// Deletes the named items from one filearea and then saves it once. The checks run in a
		/// fixed order: "files" present and non-empty, repository name, opening the repository,
		/// filearea name, opening the filearea. Each failed check returns before any delete.
		/// </summary>
		private void DeleteFiles( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			if ( !session.IsInRole( "Administrator" ) && !session.IsInRole( "DocsWriter" ) )
			{
				if ( response != null )
				{
					response.Head.ErrorMessage = "You must be Administrator or DocsWriter to DeleteFiles";
					response.Head.ErrorCode = -1007;
				}
				return;
			}

			string repositoryName = request.Body[ "repository" ] as string;
			string fileareName = request.Body[ "filearea" ] as string;
			Repository repository;
			Filearea filearea;
			ICollection filenames = null;

			if ( request.Body[ "files" ] != null )
			{
				if ( request.Body[ "files" ] is ICollection )
					filenames = (ICollection)request.Body[ "files" ];
				else if ( request.Body[ "files" ] is string )
				{
					string fnamesString = (string)request.Body[ "files" ];
					filenames = fnamesString.Split( ',', ';' );
				}
				// A "files" value that is neither a collection nor a string leaves filenames null
				// and is reported as "No file(s) specified".
				if ( filenames == null || filenames.Count == 0 )
				{
					if ( response != null )
					{
						response.Head.ErrorMessage = "No file(s) specified.";
						response.Head.ErrorCode = -1;
					}
					return;
				}
			}
			else
			{
				if ( response != null )
				{
					response.Head.ErrorMessage = "Missing 'files' property from body";
					response.Head.ErrorCode = -1;
				}
				return;
			}
			if ( string.IsNullOrEmpty( repositoryName ) )
			{
				if ( response != null )
				{
					response.Head.ErrorMessage = "Missing 'repository' property from body";
					response.Head.ErrorCode = -1;
				}
				return;
			}
			try
			{
				repository = FetchRepository( repositoryName, session );
			}
			catch ( Exception e )
			{
				string errmsg = string.Format( "Could not open repository {0} : {1}", repositoryName, e.Message );
				Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorCode = -1010;
					response.Head.ErrorMessage = errmsg;
				}
				return;
			}
			if ( string.IsNullOrEmpty( fileareName ) )
			{
				if ( response != null )
				{
					response.Head.ErrorMessage = "Missing 'filearea' property from body";
					response.Head.ErrorCode = -1;
				}
				return;
			}

			try
			{
				// A cached filearea is used if present; otherwise it is opened after CheckName,
				// and a thrown ArgumentException is reported as an open failure.
				filearea = (Filearea)repository.Fileareas[ fileareName ] ?? repository.OpenFilearea( CheckName( fileareName ) );
			}
			catch ( Exception e )
			{
				string errmsg = string.Format( "Could not open file area : {0} : {1}", fileareName, e.Message );
				Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorMessage = errmsg;
					response.Head.ErrorCode = -1010;
				}
				return;
			}

			try
			{
				// Save runs only if at least one named item existed, so a request naming only
				// unknown files changes nothing and reports no error.
				bool saveFilearea = false;
				foreach ( string fname in filenames )
				{
					FileItem item = filearea.FileItems[ fname ] as FileItem;
					if ( item != null )
					{
						item.Delete();
						saveFilearea = true;
					}
				}
				if ( saveFilearea )
					filearea.Save();
			}
			catch ( Exception e )
			{
				// The exception message is logged but not copied into the response text.
				string errmsg = string.Format( "Error while saving filearea {0}", filearea.Name );
				Logging.Log( LogContent.Server, errmsg, e, Severity.Error );
				if ( response != null )
				{
					response.Head.ErrorMessage = errmsg;
					response.Head.ErrorCode = -1011;
				}
			}
		}

		/// <summary>
		/// The session cache is checked first using the raw name; CheckName runs only on a cache
		/// miss. A repository opened from disk here is not put into the cache, so only
		/// CreateRepository ever fills it.
		/// </summary>
		private Repository FetchRepository( string repositoryName, IFusionSession session )
		{
			string repository_key = "Rep." + repositoryName;
			return (Repository)session[ repository_key ] ?? DocsContext.OpenRepository( m_path, CheckName( repositoryName ) );
		}

		/// <summary>
		/// Copies attachment properties onto a FileItem using the same keys GetItemProperties
		/// writes. Each string property follows one rule: a null value leaves the item unchanged,
		/// an empty string clears the property to null, and any other value is passed through
		/// Utilities.SetString. The direct (string) casts throw on a non-string value, which
		/// PutFiles treats as a failure of that attachment.
		/// </summary>
		private static void SetItemProperties( FileItem item, IAttachment att )
		{
			string lua = (string)att[ "lastupdateby" ];
			string ti = (string)att[ "title" ];
			string sub = (string)att[ "subjects" ];
			string dt = (string)att[ "doctype" ];
			object ddo = att[ "docdate" ];
			string dg = (string)att[ "docgroup" ];
			string des = (string)att[ "description" ];
			string abstr = (string)att[ "abstract" ];
			string wr = (string)att[ "writer" ];
			string author = (string)att[ "author" ];
			string ts = (string)att[ "cultures" ];
			object s = att[ "status" ];
			string use = (string)att[ "user" ];
			string cus = (string)att[ "customer" ];
			string cp = (string)att[ "contactperson" ];
			string rec = (string)att[ "receiver" ];
			string sen = (string)att[ "sender" ];
			string sa = (string)att[ "seealso" ];
			string cr = (string)att[ "caseref" ];
			string imr = (string)att[ "imageref" ];
			string mt = (string)att[ "mimetype" ];

			// When an item's CreatedBy is still null, it is set from this value too, so the first
			// writer is recorded as creator.
			if ( lua != null )
			{
				if ( item.CreatedBy == null )
					item.CreatedBy = lua;
				item.LastUpdateBy = lua;
			}
			if ( ti != null )
				item.Title = ti.Length == 0 ? null : Utilities.SetString( ti );
			if ( sub != null )
				item.Subjects = sub.Length == 0 ? null : Utilities.SetString( sub );
			if ( dt != null )
				item.Doctype = dt.Length == 0 ? null : Utilities.SetString( dt );
			if ( dg != null )
				item.Docgroup = dg.Length == 0 ? null : Utilities.SetString( dg );
			if ( des != null )
				item.Description = des.Length == 0 ? null : Utilities.SetString( des );
			if ( abstr != null )
				item.Abstract = abstr.Length == 0 ? null : Utilities.SetString( abstr );
			if ( wr != null )
				item.Writer = wr.Length == 0 ? null : Utilities.SetString( wr );
			if ( author != null )
				item.Author = author.Length == 0 ? null : Utilities.SetString( author );
			if ( ts != null )
				item.Cultures = ts.Length == 0 ? null : Utilities.SetString( ts );
			if ( use != null )
				item.User = use.Length == 0 ? null : Utilities.SetString( use );
			if ( cus != null )
				item.Customer = cus.Length == 0 ? null : Utilities.SetString( cus );
			if ( cp != null )
				item.ContactPerson = cp.Length == 0 ? null : Utilities.SetString( cp );
			if ( rec != null )
				item.Receiver = rec.Length == 0 ? null : Utilities.SetString( rec );
			if ( sen != null )
				item.Sender = sen.Length == 0 ? null : Utilities.SetString( sen );
			if ( sa != null )
				item.SeeAlso = sa.Length == 0 ? null : Utilities.SetString( sa );
			if ( cr != null )
				item.CaseRef = cr.Length == 0 ? null : Utilities.SetString( cr );
			if ( imr != null )
				item.ImageRef = imr.Length == 0 ? null : Utilities.SetString( imr );

			// docdate and status are applied only when the attachment holds exactly a DateTime or
			// an int; other types are silently ignored.
			if ( ddo != null && ddo is DateTime )
				item.Docdate = (DateTime)ddo;

			if ( s != null && s is int )
				item.Status = (int)s;

			// Unlike the other strings, an empty mimetype is not turned into null but handed to
			// Utilities.SetString.
			if ( mt != null )
				item.MimeTypeSerialized = Utilities.SetString( mt );
		}

		/// <summary>
		/// Writes item metadata onto an outgoing attachment, skipping properties that hold their
		/// default value so the client sees only meaningful fields. Name and size are always
		/// written.
		/// </summary>
		private static void GetItemProperties( IAttachment att, FileItem item )
		{
			att[ "name" ] = item.Name;
			if ( item.Extension != null )
				att[ "extension" ] = item.Extension;
			if ( item.CreatedBy != null )
				att[ "createdby" ] = item.CreatedBy;
			if ( item.LastUpdateBy != null )
				att[ "lastupdateby" ] = item.LastUpdateBy;
			if ( item.Created != DateTime.MinValue )
				att[ "created" ] = item.Created;
			if ( item.LastUpdate != DateTime.MinValue )
				att[ "lastupdate" ] = item.LastUpdate;
			if ( item.Title != null )
				att[ "title" ] = item.Title;
			if ( item.Subjects != null )
				att[ "subjects" ] = item.Subjects;
			if ( item.Doctype != null )
				att[ "doctype" ] = item.Doctype;
			if ( item.Docdate != DateTime.MinValue )
				att[ "docdate" ] = item.Docdate;
			if ( item.Docgroup != null )
				att[ "docgroup" ] = item.Docgroup;
			if ( item.Description != null )
				att[ "description" ] = item.Description;
			if ( item.Abstract != null )
				att[ "abstract" ] = item.Abstract;
			if ( item.Writer != null )
				att[ "writer" ] = item.Writer;
			if ( item.Author != null )
				att[ "author" ] = item.Author;
			if ( item.Cultures != null )
				att[ "cultures" ] = item.Cultures;
			// A status of 0 is not sent, so a client cannot tell status 0 from a missing status.
			if ( item.Status != 0 )
				att[ "status" ] = item.Status;
			if ( item.User != null )
				att[ "user" ] = item.User;
			if ( item.Customer != null )
				att[ "customer" ] = item.Customer;
			if ( item.ContactPerson != null )
				att[ "contactperson" ] = item.ContactPerson;
			if ( item.Receiver != null )
				att[ "receiver" ] = item.Receiver;
			if ( item.Sender != null )
				att[ "sender" ] = item.Sender;
			if ( item.SeeAlso != null )
				att[ "seealso" ] = item.SeeAlso;
			if ( item.CaseRef != null )
				att[ "caseref" ] = item.CaseRef;
			if ( item.ImageRef != null )
				att[ "imageref" ] = item.ImageRef;
			if ( item.MimeTypeSerialized != null )
				att[ "mimetype" ] = item.MimeTypeSerialized;
			// Version, width and height are sent only when greater than 1, e.g. an item at version
			// 1 carries no "version" key.
			if ( item.Version > 1 )
				att[ "version" ] = item.Version;
			if ( item.Width > 1 )
				att[ "width" ] = item.Width;
			if ( item.Height > 1 )
				att[ "height" ] = item.Height;
			att[ "size" ] = item.Size;
		}

		/// <summary>
		/// Returns the name unchanged when it is usable as a single file or folder name. It rejects
		/// "." and "..", and any name containing a character from Path.GetInvalidFileNameChars,
		/// which includes the directory separator. A null name passes through without error, so
		/// callers still need their own null checks.
		/// </summary>
		private static string CheckName( string name )
		{
			if ( name != null && ( name == "." || name == ".." || name.IndexOfAny( Path.GetInvalidFileNameChars() ) >= 0 ) )
				throw new ArgumentException( string.Format( "Invalid name: {0}", name ) );
			return name;
		}

		/// <summary>
		/// Returns true if any entry equals searchString under ordinal comparison that ignores
		/// case, e.g. "PDF" matches "pdf". An empty array returns false.
		/// </summary>
		private static bool ContainsString( IEnumerable<string> array, string searchString )
		{
			return array.Any( s => string.Equals( s, searchString, StringComparison.OrdinalIgnoreCase ) );
		}
	}

	#endregion FileService
}
