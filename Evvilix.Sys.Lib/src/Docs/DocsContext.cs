/*
 * Manages repositories stored as folders named "<path>\<name>.repository", each holding a
 * "<name>.config" file that ConfigFile<Repository> reads and writes. OpenRepository loads that
 * file, then sets Path from the location it was opened from and clears the dirty flag.
 * CreateRepository refuses an existing folder, creates it, and saves a new Repository into it.
 * GetAllRepositories scans a folder for repository directories, opens each one, and builds a
 * DataTable row per repository. Two internal helpers convert between DateTime and the compact
 * "YYYYMMDD-HHMMSS" text form.
 */
using System;
using System.Data;
using System.Text;
using System.IO;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.Sys.Lib.Docs
{
    public class DocsContext {
        /// <summary>
        /// The constructor is private, so the class is used only through its static members.
        /// </summary>
        private DocsContext()
        {
             
        }

        /// <summary>
        /// Opens a repository.
        /// </summary>
        /// <param name="name">The name of the repository.</param>
        /// <returns></returns>
        public static Repository OpenRepository(string path, string name) {
            #region Parm check Error Return
            if (String.IsNullOrEmpty(path))
                throw new ArgumentNullException("Missing arguments in DocsContext.LoadRepository");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException("Missing arguments in DocsContext.LoadRepository"); 
            #endregion

            // For example, path "C:\docs" and name "Main" give the folder
            // "C:\docs\Main.repository" and the config file "C:\docs\Main.repository\Main.config".
            string fullPath = GetRepositoryPath(path, name);

            string configFileName = String.Format("{0}\\{1}.config", fullPath, name);
            var cf = new ConfigFile<Repository>(configFileName);
            Repository res = cf.LoadConfiguration();
            // A null result from LoadConfiguration means the load failed, and cf.Error supplies
            // the reason for the DocsException message.
            if(res != null)
            {
                // Path comes from where the repository was opened, not from the config file, so a
                // moved folder still resolves; IsDirty is cleared afterwards so a freshly opened
                // repository starts clean.
                res.Path = fullPath;
                res.IsDirty = false;
                return res;
            } else throw new DocsException(DocsErrors.LoadError,
                                           String.Format("Could not Open repository [{0}] : [{1}]", name, cf.Error),
                                           "DocsContext.OpenRepository", null);
        }

        public static Repository CreateRepository(string path, string name, string description, string createdBy) {
            #region Parm check Error Return
            if (String.IsNullOrEmpty(path))
                throw new ArgumentNullException("Missing arguments in DocsContext.CreateRepository");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException("Missing arguments in DocsContext.CreateRepository"); 
            #endregion

            string fullPath = GetRepositoryPath(path, name);
            // An existing folder counts as an existing repository, and the ExistsError is raised
            // before anything is created on disk.
            if (Directory.Exists(fullPath))
                throw new DocsException(DocsErrors.ExistsError, 
                    String.Format("Cannot create repository, the repository [{0}] already exists in [{1}]", name, path),
                    "DocsContext.CreateRepository", null);

            Directory.CreateDirectory(fullPath);

            var rep = new Repository {
                Name = name,
                Created = DateTime.Now,
                Path = fullPath,
                Description = description,
                CreatedBy = createdBy
            };
            // Save runs after the folder has been created, so the config file is written into it.
            rep.Save();
            return rep;
        }

      
        /// <summary>
        /// Checks for existance of a Repository.
        /// </summary>
        /// <param name="name">The name to check for.</param>
        /// <returns></returns>
        public static bool ExistsRepository(string path, string name) {        
            // Existence is judged only by the folder, not by whether its config file is present or
            // readable.
            return Directory.Exists(GetRepositoryPath(path, name));
        }
        public static string GetRepositoryPath(string path, string name) {
            return String.Format("{0}\\{1}.repository", path, name);
        }
        public static void DeleteRepository(string path, string name) {
            // The delete is recursive, so every file inside the repository folder goes with it;
            // Directory.Delete throws if the folder does not exist.
            Directory.Delete(GetRepositoryPath(path, name), true);
        }

        /// <summary>
        /// Returns a DATATABLE containing the Repositories
        /// </summary>
        /// <param name="DocsPath">Path to the Repositories</param>
        /// <returns>The DataTable.</returns>
        public static DataTable GetAllRepositories(string DocsPath) {
            // The schema is built first, so an empty DocsPath still returns a table with all seven
            // columns and no rows.
            var dt = new DataTable("Repository");
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Created", typeof(DateTime));
            dt.Columns.Add("CreatedBy", typeof(string));
            dt.Columns.Add("Description", typeof(string));
            dt.Columns.Add("Fileareas", typeof(string));
            dt.Columns.Add("MaxFileareas", typeof(int));
            dt.Columns.Add("Path", typeof(string));

            if (String.IsNullOrEmpty(DocsPath))
                return dt;

            string[] dirs = Directory.GetDirectories(DocsPath, "*.repository");
            foreach (string s in dirs)
            {
                // Takes the name between the last separator (backslash, or the slash Mono puts
                // between folder and entry) and ".repository". IndexOf finds the first occurrence,
                // so a parent folder containing ".repository" breaks this extraction.
                int start = s.LastIndexOfAny(new[] { '\\', '/' });
                int end = s.IndexOf(".repository");
                // Any directory whose name cannot be split this way throws, which stops the whole
                // listing instead of skipping that entry.
                if( end > -1 && start > -1 && start < end)
                {

					try
					{ 
						// For example, with s = "C:\docs\Main.repository", start is 7 and end is
						// 12, so Substring(8, 4) yields "Main".
						string name = s.Substring(start + 1, end - start - 1);
						// OpenRepository rebuilds the same folder path from DocsPath and the
						// extracted name, then reads its config file.
						Repository r = OpenRepository(DocsPath, name);

						if(r == null)
							throw new Exception("The repository: "+ s + " is not an valid repository, Failed to get all Repositories");
						

						//create the repository row
						var row = dt.NewRow();
						//fill the values from the metadata
						row["Name"] = r.Name;
						row["Created"] = r.Created;
						row["CreatedBy"] = r.CreatedBy;
						row["Description"] = r.Description;
						var fileareas = new StringBuilder();

						r.OpenFileareas();
						foreach(Filearea fa in r.Fileareas)
						{
							// The separator goes only between names, so fileareas "Docs" and
							// "Mail" give "Docs;Mail", and a repository with no fileareas gives an
							// empty string.
							if(fileareas.Length > 0)
							    fileareas.Append(";");
							fileareas.Append(fa.Name);
						}
						row["Fileareas"]= fileareas.ToString();
						row["MaxFileareas"] = r.MaxFileareas;
						row["Path"] = r.Path;

						//add the repository inf to the return datatable
						dt.Rows.Add(row);

					}
					catch(Exception e)
					{
						 // Any failure while opening or reading a repository is wrapped with the
						 // folder name and the original exception as inner exception, and it ends
						 // the scan.
						 throw new Exception("The repository: "+ s + " is not an valid repository, Failed to get all Repositories", e);
					}
                }
                else
				{
                    throw new Exception("Cant open repository: " + s);
				}

			}

            return dt;
        }

    /// <summary>
    /// Converts a YYYYMMDD-HHMMSS string to a DateTime.
    /// </summary>
    /// <param name="text">The string to convert.</param>
    /// <returns>The DateTime.</returns>
    internal static DateTime ToDateTimeFromShort(string text) {
        // Fixed positions are read: year from characters 0–3, month from 4–5, day from 6–7;
        // int.Parse throws a FormatException on non-digits.
        int year = int.Parse(text.Substring(0, 4));
        int month = int.Parse(text.Substring(4, 2));
        int day = int.Parse(text.Substring(6, 2));
        int hour = 0, minute = 0, second = 0;
        // Text of exactly eight characters gives midnight; otherwise character 8 (the dash) is
        // skipped and hours, minutes and seconds come from 9–10, 11–12 and 13–14, so text of 9 to
        // 14 characters makes Substring throw.
        if (text.Length > 8) {
            hour = int.Parse(text.Substring(9, 2));
            minute = int.Parse(text.Substring(11, 2));
            second = int.Parse(text.Substring(13, 2));
        }
        // An out-of-range part, such as month 13 or hour 24, makes the DateTime constructor throw
        // ArgumentOutOfRangeException.
        DateTime res = new DateTime(year, month, day, hour, minute, second);
        return res;
    }

    /// <summary>
    /// Converts a DateTime into a YYYYMMDD-HHMMSS string.
    /// </summary>
    /// <param name="dateTime">The DateTime to convert.</param>
    /// <returns>The string.</returns>
    internal static string DateTimeAsShort(DateTime dateTime) {
        // The year is left-padded with zeros to four digits, so year 5 becomes "0005" and
        // ToDateTimeFromShort can read it back from fixed positions.
        string year = dateTime.Year.ToString();
        if (year.Length == 3)
            year = string.Concat("0", year);
        else if (year.Length == 2)
            year = string.Concat("00", year);
        else if (year.Length == 1)
            year = string.Concat("000", year);

        string month = dateTime.Month.ToString();
        if (month.Length == 1)
            month = String.Concat("0", month);

        string day = dateTime.Day.ToString();
        if (day.Length == 1)
            day = string.Concat("0", day);

        string hour = dateTime.Hour.ToString();
        if (hour.Length == 1)
            hour = string.Concat("0", hour);

        string minute = dateTime.Minute.ToString();
        if (minute.Length == 1)
            minute = string.Concat("0", minute);

        string second = dateTime.Second.ToString();
        if (second.Length == 1)
            second = string.Concat("0", second);

        // Hour is the 0–23 value of DateTime.Hour, and milliseconds are dropped, so a round trip
        // through ToDateTimeFromShort loses sub-second precision.
        return string.Format("{0}{1}{2}-{3}{4}{5}",year, month, day, hour, minute, second);
    }
  }
}
