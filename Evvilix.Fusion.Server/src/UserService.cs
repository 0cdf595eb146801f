/*
 * Exposes user administration as an adapter service registered under "Fusion.User". Each handler
 * reads named fields from request.Body and edits FusionUser records held in FusionContext.Users.
 * Problems are reported by setting an error on the response and logging it, and changes are
 * written with FusionContext.SaveFusionUsers. For each new user, SaveUser creates a home folder
 * under a Users directory below the process's working directory, after checking that the resolved
 * path stays inside it. SaveUser also calls SaveConnections and GetUsers directly with its own
 * request and response, so those handlers see a body built for SaveUser. The connection handlers
 * target the user named by "userid" or, when it is absent, the session's current user, and can be
 * narrowed to the subconnections of a named parent.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Fusion.Server
{
	public class UserService : AdapterService
	{
		/// <summary>
		/// Captured once in the constructor, so a later change of the working directory does not
		/// move the Users folder.
		/// </summary>
		readonly string m_currentDir;
		/// <summary>
		/// Built with a literal backslash, so a working directory of C:\srv gives C:\srv\Users;
		/// IsInsideUsersFolder and the home paths in SaveUser are both derived from this value.
		/// </summary>
		readonly string m_path;

		/// <summary>
		/// Binds each handler to its message name; all of them pass the same role string. GetUsers
		/// passes null as the body type where the others pass IMessageBody.
		/// </summary>
		public UserService( IFusionServer server ) : base( "Fusion.User", server )
		{
			m_currentDir = Directory.GetCurrentDirectory();
			m_path = string.Format( "{0}\\Users", m_currentDir );

			AddMethod( "GetUsers", "Administrator", null, new AdapterMethod( GetUsers ), true );
			AddMethod( "SaveUser", "Administrator", typeof( IMessageBody ), new AdapterMethod( SaveUser ) );
			AddMethod( "DeleteUser", "Administrator", typeof( IMessageBody ), new AdapterMethod( DeleteUser ) );
			AddMethod( "ChangePassword", "Administrator", typeof( IMessageBody ), new AdapterMethod( ChangePassword ) );
			AddMethod( "SaveConnections", "Administrator", typeof( IMessageBody ), new AdapterMethod( SaveConnections ) );
			AddMethod( "GetConnections", "Administrator", typeof( IMessageBody ), new AdapterMethod( GetConnections ), true );
			AddMethod( "DeleteConnections", "Administrator", typeof( IMessageBody ), new AdapterMethod( DeleteConnections ) );
			AddMethod( "SaveScheduledTask", "Administrator", typeof( IMessageBody ), new AdapterMethod( SaveScheduledTask ) );
			AddMethod( "SetupConnections", "Administrator", typeof( IMessageBody ), new AdapterMethod( SetupConnections ) );
			AddMethod( "InvalidateUser", "Administrator", typeof( IMessageBody ), new AdapterMethod( InvalidateUser ), true );
		}


		/// <summary>
		/// Creates the user or updates it. For an existing user only the fields present in the body
		/// overwrite stored values. A new user gets every field, even null ones, plus a home
		/// folder. The user is then added, any connections are saved and the users are persisted.
		/// When the response has a body, it is filled with this user's row.
		/// </summary>
		private void SaveUser( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			// Variable types returned from RequestMessage are unknown and we cannot risk the implicit javascript casing to string
			string userid = (string)( request.Body[ "userid" ] != null ? request.Body[ "userid" ] : null );
			string password = (string)( request.Body[ "password" ] != null ? request.Body[ "password" ] : null );
			string fullname = (string)( request.Body[ "fullname" ] != null ? request.Body[ "fullname" ] : null );
			string email = (string)( request.Body[ "email" ] != null ? request.Body[ "email" ] : null );
			string roles = (string)( request.Body[ "roles" ] != null ? request.Body[ "roles" ] : null );
			// Left as object because SaveConnections accepts either a single
			// ConnectionConfiguration or a collection of them.
			object connections = request.Body[ "connections" ];

			if( userid != null )
			{
				// The result of this lookup decides between the update path and the create path.
				FusionUser user = FusionContext.Users.GetUser( userid );
				if( user != null )
				{
					if( fullname != null )
						user.Fullname = fullname;
					if( email != null )
						user.Email = email;
					if( roles != null )
						user.Roles = roles;

					// Only a supplied password is applied, so an update without "password" keeps
					// the stored one.
					if( password != null )
						user.SetPassword( password );
				}
				else
				{
					// From here on, any return skips AddUser, so no record is kept for a user
					// whose home folder could not be prepared.
					user = new FusionUser();
					user.UserId = userid;
					user.SetPassword( password );
					user.Fullname = fullname;
					user.Email = email;
					user.Roles = roles;

					// The Users folder is created on first need; if that fails, the error goes
					// into the response head and the new user is discarded.
					if( !Directory.Exists( m_path ) )
					{
						try
						{
							Directory.CreateDirectory( m_path );
						}
						catch( Exception ex )
						{
							string error = string.Format( "Error creating directory {0} : {1}", m_path, ex.Message );
							Logging.Log( LogContent.Service, error, ex );
							if( response != null )
							{
								response.Head.ErrorMessage = error;
								response.Head.ErrorCode = (int)FusionErrorCode.APP_GENERAL;
							}

							return;
						}
					}

					user.Homepath = string.Format( "{0}\\{1}.user", m_path, user.UserId );
					try
					{
						// Kept inside the try because Path.GetFullPath can throw for malformed
						// paths; such exceptions are reported through the same "Error creating
						// directory" response as a failed CreateDirectory.
						if( !IsInsideUsersFolder( user.Homepath ) )
						{
							string error = FusionTexts.SetError( response, FusionErrorCode.PROT_INV_PARAM, "userid" );
							Logging.Log( LogContent.Service, error );
							return;
						}
						Directory.CreateDirectory( user.Homepath );
					}
					catch( Exception ex )
					{
						string error = string.Format( "Error creating directory {0} : {1}", user.Homepath, ex.Message );
						Logging.Log( LogContent.Service, error, ex );
						if( response != null )
						{
							response.Head.ErrorMessage = error;
							response.Head.ErrorCode = (int)FusionErrorCode.APP_GENERAL;
						}
						return;
					}

				}
				// Reached on both paths, with either the user that was found or the one just
				// built.
				FusionContext.Users.AddUser( user );


				// "parent" is cleared so that SaveConnections stores the connections at user
				// level. SaveConnections resolves the user from the same "userid" and persists the
				// users itself, so users are saved twice on this path.
				if( connections != null )
				{
					// SaveConnections:
					// Set to null so connections cannot have a parent when saving from User Tree
					request.Body[ "parent" ] = null;
					SaveConnections( request, response, adapterService, session );
				}

				FusionContext.SaveFusionUsers();

				// GetUsers reads the same request, and because "userid" is set, the response holds
				// only this user's row rather than the full list.
				if( response != null && response.Body != null )
					GetUsers( request, response, adapterService, session );
			}
			else
			{
				// A missing userid changes nothing and saves nothing.
				string error = FusionTexts.SetError( response, FusionErrorCode.PROT_INV_PARAM, "userid - missing" );
				Logging.Log( LogContent.Service, error );
			}
		}

		/// <summary>
		/// Both paths are normalised, and a separator is appended to the base path, so a sibling
		/// folder cannot pass as a prefix. With base C:\srv\Users\, the path C:\srv\Users2\a.user
		/// is rejected. The comparison ignores case.
		/// </summary>
		private bool IsInsideUsersFolder( string path )
		{
			string basePath = Path.GetFullPath( m_path ).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ) + Path.DirectorySeparatorChar;
			return Path.GetFullPath( path ).StartsWith( basePath, StringComparison.OrdinalIgnoreCase );
		}

		/// <summary>
		/// Returns users as a DataTable named "Users" with five string columns, under the response
		/// key "users". When "userid" is given, the table holds at most one row; an unknown id
		/// yields an empty table and no error.
		/// </summary>
		private void GetUsers( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			DataTable users = new DataTable( "Users" );
			users.Columns.Add( "UserId", typeof( string ) );
			users.Columns.Add( "Fullname", typeof( string ) );
			users.Columns.Add( "Email", typeof( string ) );
			users.Columns.Add( "Roles", typeof( string ) );
			users.Columns.Add( "Homepath", typeof( string ) );

			// request.Body is checked for null here, but response.Body is written without a check;
			// SaveUser calls this only after checking response.Body.
			string userid = null;
			if( request.Body != null )
				userid = (string)request.Body[ "userid" ];

			if( userid != null )
			{
				// A single user is looked up through Server.GetUser as an IFusionUser, while the
				// full list is read from FusionContext.Users. Null fields are skipped, so those
				// cells keep the column default.
				IFusionUser u = Server.GetUser( userid );
				if( u != null )
				{
					DataRow row = users.NewRow();
					row[ "UserId" ] = u.UserId;
					if( u.Fullname != null )
						row[ "Fullname" ] = u.Fullname;

					if( u.Email != null )
						row[ "Email" ] = u.Email;

					if( u.Roles != null )
						row[ "Roles" ] = u.Roles;

					if( u.Homepath != null )
						row[ "Homepath" ] = u.Homepath;

					users.Rows.Add( row );
				}
			}
			else
			{
				foreach( FusionUser u in FusionContext.Users.Users )
				{
					DataRow row = users.NewRow();
					row[ "UserId" ] = u.UserId;
					row[ "Fullname" ] = u.Fullname;
					row[ "Email" ] = u.Email;
					row[ "Roles" ] = u.Roles;
					row[ "Homepath" ] = u.Homepath;

					users.Rows.Add( row );
				}
			}
			response.Body[ "users" ] = users;
		}

		/// <summary>
		/// Checks that the user exists first, so an unknown id is reported as DB_ENTRY_NOT_FOUND.
		/// Users are persisted only after an actual deletion.
		/// </summary>
		private static void DeleteUser( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			string userid = (string)request.Body[ "userid" ];

			if( userid != null )
			{
				if( FusionContext.Users.GetUser( userid ) != null )
				{
					FusionContext.Users.DeleteUser( userid );
					FusionContext.SaveFusionUsers();
				}
				else
				{
					string error = FusionTexts.SetError( response, FusionErrorCode.DB_ENTRY_NOT_FOUND, "User" );
					Logging.Log( LogContent.Service, error );
				}
			}
			else
			{
				string error = FusionTexts.SetError( response, FusionErrorCode.PROT_INV_PARAM, "userid - missing" );
				Logging.Log( LogContent.Service, error );
			}
		}

		/// <summary>
		/// Reads the key "UserId", with a capital I, unlike "userid" in the other handlers. A null
		/// body does nothing and sets no error.
		/// </summary>
		private static void InvalidateUser( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			IMessageBody RQ = request.Body;
			if( RQ != null )
			{
				string Username = (string)RQ[ "UserId" ];

				// The session's role is checked again inside the handler. Without it the handler
				// sets OP_INSUFFICIENT_PRIV and leaves the user untouched.
				if( session.IsInRole( "Administrator" ) )
				{
					FusionUser user = FusionContext.Users.GetUser( Username );
					if( user != null )
					{
						// Server will log out all sessions connected to this user.
						user.Invalidate();
					}
					else
					{
						// The id is appended with no separator, so "bob" is reported as
						// "UserIdbob".
						string error = FusionTexts.SetError( response, FusionErrorCode.DB_ENTRY_NOT_FOUND, "UserId" + Username );
						Logging.Log( LogContent.Service, error );
					}

				}
				else
				{
					// insufficient Access
					string error = FusionTexts.SetError( response, FusionErrorCode.OP_INSUFFICIENT_PRIV );
					Logging.Log( LogContent.Service, error );
				}
			}
		}

		/// <summary>
		/// Administrator can change all passwords
		/// Users can only change his/her own password
		/// </summary>
		private static void ChangePassword( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			// An administrator session looks the user up by name alone; other sessions pass
			// OldPassword to the two-argument lookup. No error is set on any failure, so the
			// caller sees success only through "success" = "true".
			IMessageBody RQ = request.Body;
			if( RQ != null )
			{
				string Username = (string)RQ[ "UserName" ];
				string new_password = (string)RQ[ "NewPassword" ];
				string old_password = (string)RQ[ "OldPassword" ];

				FusionUser user = session.IsInRole( "Administrator" ) ? FusionContext.Users.GetUser( Username ) : FusionContext.Users.GetUser( Username, old_password );

				if( user != null )
				{
					// A password needs at least six characters: "abcde" (5) is ignored and
					// "abcdef" (6) is stored. A null password is ignored as well.
					if( new_password != null && new_password.Length > 5 )
					{
						user.SetPassword( new_password );
						FusionContext.SaveFusionUsers();
						if( response != null )
							response.Body[ "success" ] = "true";
					}
				}
			}
		}

		/// <summary>
		/// Attaches one or more ConnectionConfiguration objects to a user, under "parent" when one
		/// is given, which is passed through unchanged. Users are persisted even when an error was
		/// set, so items stored before a failure stay saved.
		/// </summary>
		private static void SaveConnections( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			string userid = (string)request.Body[ "userid" ];  // UserId to whom the connections will be saved to.
			object connections = request.Body[ "connections" ];
			string parent = (string)request.Body[ "parent" ];

			// The direct cast throws InvalidCastException if the session's current user is not a
			// FusionUser. SaveScheduledTask uses "as" instead, which yields null and a "User"
			// not-found error.
			FusionUser user = userid != null ? FusionContext.Users.GetUser( userid ) : (FusionUser)session.CurrentUser;

			if( user != null )
			{
				if( connections != null )
				{
					if( connections is ConnectionConfiguration )
					{
						if( !user.SetConnection( parent, (ConnectionConfiguration)connections ) )
						{
							// Could Not be Saved to User
							string error = FusionTexts.SetError( response, FusionErrorCode.PROT_INV_PARAM, "connections could not be saved" );
							Logging.Log( LogContent.Service, error );
						}
					}
					else
						if( connections is ICollection )
					{
						// Each item is cast to ConnectionConfiguration, so an item of another type
						// throws. The loop stops at the first item SetConnection refuses; the
						// items before it are already set.
						foreach( var item in (ICollection)connections )
						{
							if( !user.SetConnection( parent, (ConnectionConfiguration)item ) )
							{
								// Could Not be Saved to User
								string error = FusionTexts.SetError( response, FusionErrorCode.PROT_INV_PARAM, "connections - array - could not be Saved to user" );
								Logging.Log( LogContent.Service, error );
								break;
							}
						}
					}
					else
					{
						// Any other body type, for example a string, is rejected with
						// PROT_INV_PARAM naming the type received.
						string error = FusionTexts.SetError( response, FusionErrorCode.PROT_INV_PARAM, string.Format( "connections is type {0} - ConnectionConfiugration or ICollection expected.", connections.GetType() ) );
						Logging.Log( LogContent.Service, error );
					}
				}
				else
				{
					string error = FusionTexts.SetError( response, FusionErrorCode.PROT_INV_PARAM, "connections is null" );
					Logging.Log( LogContent.Service, error );
				}

				FusionContext.SaveFusionUsers();
			}
			else
			{
				string error = FusionTexts.SetError( response, FusionErrorCode.DB_ENTRY_NOT_FOUND, "User" );
				Logging.Log( LogContent.Service, error );
			}
		}

		/// <summary>
		/// Follows the same pattern as SaveConnections for ScheduledTask objects.
		/// SetScheduledTask's result is not checked, so every element of a collection is applied,
		/// and users are saved even after a type error.
		/// </summary>
		private static void SaveScheduledTask( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			string userid = (string)request.Body[ "userid" ]; // UserId of the user to whom the task should be saved to
			object tasks = request.Body[ "tasks" ];


			// "as" makes a current user that is not a FusionUser fall through to the not-found
			// branch instead of throwing.
			FusionUser user = userid != null ? FusionContext.Users.GetUser( userid ) : session.CurrentUser as FusionUser;

			if( user != null )
			{
				if( tasks != null )
				{
					if( tasks is ScheduledTask )
						user.SetScheduledTask( (ScheduledTask)tasks );
					else
						if( tasks is ICollection )
					{
						foreach( var task in (ICollection)tasks )
						{
							user.SetScheduledTask( (ScheduledTask)task );
						}
					}
					else
					{
						string error = FusionTexts.SetError( response, FusionErrorCode.PROT_INV_PARAM, string.Format( "task(s) type {0} - ScheduledTask or ICollection expected.", tasks.GetType() ) );
						Logging.Log( LogContent.Service, error );
					}
				}
				else
				{
					string error = FusionTexts.SetError( response, FusionErrorCode.PROT_INV_PARAM, "task(s) - null" );
					Logging.Log( LogContent.Service, error );
				}

				FusionContext.SaveFusionUsers();
			}
			else
			{
				string error = FusionTexts.SetError( response, FusionErrorCode.DB_ENTRY_NOT_FOUND, "User" );
				Logging.Log( LogContent.Service, error );
			}
		}

		/// <summary>
		/// Read-only lookup with four cases, set by whether "parent" is non-empty and whether
		/// "connections" is a name or a collection. Any other value, including null or a number,
		/// returns everything at that level. Nothing is done when there is no response to fill.
		/// </summary>
		private static void GetConnections( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			string userid = (string)request.Body[ "userid" ];  // Request connections from this userid
			string parent = (string)request.Body[ "parent" ];  // Request connections from subconnections of this parent
			object connections = request.Body[ "connections" ]; // Connection name or collection of connection names to return

			if( response == null )
				return;

			// An empty "parent" string counts as no parent, because of the IsNullOrEmpty check
			// below.
			FusionUser user = userid != null ? FusionContext.Users.GetUser( userid ) : (FusionUser)session.CurrentUser;
			if( user != null )
			{
				// Specific parent was requested
				if( !string.IsNullOrEmpty( parent ) )
				{
					ConnectionConfiguration parnt = user.GetConnection( parent );
					if( parnt != null )
					{
						// connections in body is a connection name or a collection of connection names
						if( connections is string )
						{
							// Names are resolved only among this parent's subconnections; a name
							// that exists only at user level is reported as not found.
							ConnectionConfiguration cf = parnt.GetSubconnection( (string)connections, null );
							if( cf != null )
								response.Body[ "connections" ] = cf;
							else
							{
								string error = FusionTexts.SetError( response, FusionErrorCode.DB_ENTRY_NOT_FOUND, string.Format( "Connection with name {0}", connections ) );
								Logging.Log( LogContent.Service, error );
							}
						}
						else
							if( connections is ICollection )
						{
							// Create new ArrayList with the desired subConnections
							ArrayList oConnections = new ArrayList();

							// All-or-nothing: for ["a","b"] with "b" missing, the error is set and
							// "connections" is never written, so "a" is not returned either.
							foreach( var connection in (ICollection)connections )
							{
								ConnectionConfiguration cf = parnt.GetSubconnection( (string)connection, null );
								if( cf != null )
									oConnections.Add( cf );
								else
								{
									string error = FusionTexts.SetError( response, FusionErrorCode.DB_ENTRY_NOT_FOUND, string.Format( "Connection with name {0}", connection ) );
									Logging.Log( LogContent.Service, error );
									return;
								}
							}
							// Add all found to response
							response.Body[ "connections" ] = oConnections;
						}
						else
							// connections not set in Body - return all in parent
							response.Body[ "connections" ] = parnt.SubConnections;
					}
					else
					{
						string error = FusionTexts.SetError( response, FusionErrorCode.DB_ENTRY_NOT_FOUND, "parent" );
						Logging.Log( LogContent.Service, error );
					}
				}
				// Parent not set
				else
				{
					if( connections is string )
					{
						ConnectionConfiguration cf = user.GetConnection( (string)connections );
						if( cf != null )
							response.Body[ "connections" ] = cf;
						else
						{
							string error = FusionTexts.SetError( response, FusionErrorCode.DB_ENTRY_NOT_FOUND, string.Format( "Connection with name {0}", connections ) );
							Logging.Log( LogContent.Service, error );
						}
					}
					else
						if( connections is ICollection )
					{
						// Create new ArrayList with the desired subConnections
						ArrayList oConnections = new ArrayList();

						// Same all-or-nothing rule as the parent branch, but resolved against the
						// user's top-level connections.
						foreach( var connection in (ICollection)connections )
						{
							ConnectionConfiguration cf = user.GetConnection( (string)connection );
							if( cf != null )
								oConnections.Add( cf );
							else
							{
								string error = FusionTexts.SetError( response, FusionErrorCode.DB_ENTRY_NOT_FOUND, string.Format( "Connection with name {0}", connection ) );
								Logging.Log( LogContent.Service, error );
								return;
							}
						}
						// Add all found to response
						response.Body[ "connections" ] = oConnections;
					}
					else
						// No parent or connections to return all
						response.Body[ "connections" ] = user.Connections;
				}
			}
			else
			{
				string error = FusionTexts.SetError( response, FusionErrorCode.DB_ENTRY_NOT_FOUND, "User" );
				Logging.Log( LogContent.Service, error );
			}
		}


		/// <summary>
		/// Removes connections by name, either from a parent's subconnections or from the user's
		/// top level. Null or an empty string clears that whole level. Users are saved afterwards
		/// in every case where the user was found, including after an invalid-type error.
		/// </summary>
		private static void DeleteConnections( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			string userid = (string)request.Body[ "userid" ];		// UserId of the user from whom the connections will be deleted.
			object connections = request.Body[ "connections" ];		// Name or array of Connectionnames
			string parent = (string)request.Body[ "parent" ];		// Parent of connections to be deleted

			FusionUser user = userid != null ? FusionContext.Users.GetUser( userid ) : (FusionUser)session.CurrentUser;

			if( user != null )
			{
				if( !string.IsNullOrEmpty( parent ) )
				{
					ConnectionConfiguration parnt = user.GetConnection( parent );
					if( parnt != null )
					{
						// With parent "p", both a missing "connections" key and "" remove every
						// subconnection of p.
						if( connections == null || ( connections is string && ( (string)connections ).Length == 0 ) )
							parnt.ClearSubconnections();    // Note: - An empty string will wipe the whole parent
						else
							if( connections is string )
							parnt.DeleteSubconnection( (String)connections );
						else
							if( connections is ICollection )
						{
							// The result of each deletion is not checked, so unknown names are
							// skipped without an error.
							foreach( var connection in (ICollection)connections )
							{
								parnt.DeleteSubconnection( (string)connection );
							}
						}
						else
						{
							string error = FusionTexts.SetError( response, FusionErrorCode.GENERAL, "connections has invalid type" );
							Logging.Log( LogContent.Service, error );
						}
					}
					else
					{
						string error = FusionTexts.SetError( response, FusionErrorCode.DB_ENTRY_NOT_FOUND, "parent" );
						Logging.Log( LogContent.Service, error );
					}
				}
				else
				{
					// Without a parent, a request that omits "connections" clears all of the
					// user's connections.
					if( connections == null || ( connections is string && ( (string)connections ).Length == 0 ) )
						user.ClearConnections();		// -- Note: An empty string will Wipe the whole User  
					else
						if( connections is string )
						user.DeleteConnection( (String)connections );
					else
						if( connections is ICollection )
					{
						foreach( var connection in (ICollection)connections )
						{
							user.DeleteConnection( (string)connection );
						}
					}
					else
					{
						string error = FusionTexts.SetError( response, FusionErrorCode.GENERAL, "connections has invalid type" );
						Logging.Log( LogContent.Service, error );
					}
				}

				// Persisted even when the type error above was set; in that case nothing has
				// changed.
				FusionContext.SaveFusionUsers();
			}
			else
			{
				string error = FusionTexts.SetError( response, FusionErrorCode.DB_ENTRY_NOT_FOUND, "User" );
				Logging.Log( LogContent.Service, error );
			}
		}


		/// <summary>
		/// Creates the connections specified in userid as the connections for the active session.
		/// </summary>
		/// <param name="request">
		/// userid = userid
		/// </param>
		/// <param name="response"></param>
		/// <param name="adapterService"></param>
		/// <param name="session"></param>
		private static void SetupConnections( IMessage request, IMessage response, AdapterService adapterService, IFusionSession session )
		{
			// Unlike the other connection handlers, this requires "userid" and does not fall back
			// to the session's user.
			string userid = (string)request.Body[ "userid" ];
			FusionUser user;

			// No Userid - error
			if( userid == null )
			{
				string error = FusionTexts.SetError( response, FusionErrorCode.PROT_INV_PARAM, "userid" );
				Logging.Log( LogContent.Service, error );
				return;
			}

			user = FusionContext.Users.GetUser( userid );
			// Unknown Userid - error
			if( user == null )
			{
				string error = FusionTexts.SetError( response, FusionErrorCode.DB_ENTRY_NOT_FOUND, string.Format( "user with userid {0}", userid ) );
				Logging.Log( LogContent.Service, error );
				return;
			}

			// Known user - setup sessions
			Session pSession = new Session();
			pSession.User = user;
			pSession.AddRoles( user.Roles, user.Roles );
			pSession.AddRole( "User", "User" );  // Make sure a known User has the minimum of User Roles
			pSession.RemoveRole( "Guest", "Guest" );  // Remove the Guest Role -> Implicit set at login but only properly valid for guests
			// An empty or null configured Culture falls back to DefaultCulture.
			pSession.Culture = !string.IsNullOrEmpty( FusionContext.FusionConfiguration.Culture ) ? FusionContext.FusionConfiguration.Culture : FusionContext.FusionConfiguration.DefaultCulture;

			// The new session is registered with PutSession and then passed to
			// FusionContext.SetupConnections, which works on that same object.
			FusionContext.PutSession( pSession );
			FusionContext.SetupConnections( pSession );
		}

	}
}
