/*
 * Prepares a SQL Server database and a running Fusion server that all the data tests share. The
 * constructor runs the SQL Server start script, then builds a model from inline XML, drops any
 * leftover database and creates it fresh through Admin, and opens a Database on it as the owner
 * login. Only after that does it copy Config into a random temp folder, start the server there and
 * log a client on as Administrator. Dispose works in reverse: it disconnects the client, stops the
 * server and then drops the database.
 */
using System;
using System.IO;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.Admin;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Messaging;
using Xunit;
using static Tests.Shared.FusionServer;

namespace Data.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer/start.sh), creates the database DataTests from a small
    /// model through 047's Admin (owner login dtowner, as the shop's creation does) and opens it as a 047
    /// Database of that owner; starts the Fusion server (mono Evvilix.Fusion.Service.exe console) on a free
    /// Fusion port in a fresh working folder with the shipped Config/ and logs on as Administrator.
    /// </summary>
    public sealed class DataFixture : IDisposable
    {
        public const string Server = "127.0.0.1,1433", Name = "DataTests", Owner = "dtowner", OwnerPassword = "Dt.owner.1";
        /// <summary>
        /// The sa password comes from the MSSQL_SA_PASSWORD environment variable when that is set,
        /// and from the built-in value otherwise. Admin, the Fusion.System admin checks and the
        /// direct SqlConnection in the admin test all use it.
        /// </summary>
        public static readonly string SaPassword = Environment.GetEnvironmentVariable("MSSQL_SA_PASSWORD") ?? "Evvilix.sa.1";
        private readonly FusionServer m_server;

        /// <summary>A table with a key sequence, its GetKey procedure and named queries; extraColumn goes into Item.</summary>
        public static Model LoadModel(string owner, string extraColumn = "")
        {
            // Model.LoadConfiguration reads from a path, so the XML has to be written to disk
            // first. The full GUID in the name keeps each call on its own file, even when the
            // fixture and the admin test load models at the same time.
            string path = Path.Combine(Path.GetTempPath(), "data-tests-" + Guid.NewGuid().ToString("N") + ".model.config");
            // extraColumn is spliced in verbatim after the LastUpdate ColDef, so it must be a
            // complete ColDef element or empty. GetKey reserves a block of @Cnt keys and returns
            // the first one, LastKey - @Cnt + 1. For example, LastKey 5 with @Cnt 3 becomes 8 and
            // returns 6. When the sequence has no row, the INSERT stores @Cnt, so a first call
            // with 1 returns 1. The less-than sign in qryCheaperThan is written as &lt; because
            // the body is XML text.
            File.WriteAllText(path, @"<?xml version=""1.0"" encoding=""utf-8""?>
<Model>
  <ModelName>DataTests</ModelName>
  <Owner>" + owner + @"</Owner>
  <Tables>
    <TableDef Name=""KeySequence"">
      <Columns>
        <ColDef Name=""SeqName"" Type=""String"" Size=""50"" Null=""false"" />
        <ColDef Name=""LastKey"" Type=""Int32"" Null=""false"" />
      </Columns>
      <Keys><Key Name=""PK_KeySequence"" Type=""Primary"" Clustered=""true"" Cols=""SeqName"" /></Keys>
    </TableDef>
    <TableDef Name=""Item"">
      <Columns>
        <ColDef Name=""ItemNo"" Type=""Int32"" Null=""false"" Seq=""Item"" />
        <ColDef Name=""Name"" Type=""String"" Size=""50"" Null=""false"" />
        <ColDef Name=""Price"" Type=""Decimal"" Precision=""10"" Scale=""2"" Null=""false"" />
        <ColDef Name=""LastUpdate"" Type=""DateTime"" Null=""true"" />" + extraColumn + @"
      </Columns>
      <Keys><Key Name=""PK_Item"" Type=""Primary"" Clustered=""true"" Cols=""ItemNo"" /></Keys>
    </TableDef>
  </Tables>
  <StoredProcedures>
    <StoredProcedure Name=""GetKey"">
      <Params>
        <param Name=""@Seqn"" SqlType=""String"" Direction=""Input"" Size=""50"" />
        <param Name=""@Cnt"" SqlType=""Int32"" Direction=""Input"" Size=""4"" />
        <param Name=""@NewKey"" SqlType=""Int32"" Direction=""Output"" Size=""4"" />
      </Params>
      <Bodies>
        <Body Provider=""MSSQL"">CREATE PROCEDURE GetKey @Seqn varchar(50), @Cnt int, @NewKey int OUTPUT
AS
BEGIN
  SET NOCOUNT ON
  UPDATE KeySequence SET LastKey = LastKey + @Cnt WHERE SeqName = @Seqn
  IF @@ROWCOUNT = 0
    INSERT INTO KeySequence (SeqName, LastKey) VALUES (@Seqn, @Cnt)
  SELECT @NewKey = LastKey - @Cnt + 1 FROM KeySequence WHERE SeqName = @Seqn
END</Body>
      </Bodies>
    </StoredProcedure>
  </StoredProcedures>
  <Queries>
    <Query Name=""qryCheaperThan"">
      <QueryParams><QueryParam Name=""@Price"" SqlType=""Decimal"" /></QueryParams>
      <QueryBodies><QueryBody Provider=""MSSQL"">SELECT Name, Price FROM Item WHERE Price &lt; @Price ORDER BY Name</QueryBody></QueryBodies>
    </Query>
    <Query Name=""qryNamed"">
      <QueryParams><QueryParam Name=""@Name"" SqlType=""Text"" /><QueryParam Name=""@Other"" SqlType=""Unknown"" /></QueryParams>
      <QueryBodies><QueryBody Provider=""MSSQL"">SELECT Name FROM Item WHERE Name IN (@Name, @Other) ORDER BY Name</QueryBody></QueryBodies>
    </Query>
  </Queries>
</Model>");
            // The finally block deletes the temp file whether the load succeeds or throws.
            try { return Model.LoadConfiguration(path); }
            finally { File.Delete(path); }
        }

        public DataFixture()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // The script path is single-quoted for bash so that a path containing spaces stays one
            // argument.
            Run("bash '" + Path.Combine(Repo(), "stubs", "SqlServer", "start.sh") + "'");

            Model = LoadModel(Owner);
            var admin = new Admin(Model, Server, Name, SaPassword, OwnerPassword) { Owner = Owner };
            // Dropping first keeps a database left by an aborted run from making CreateDatabase
            // throw. The AdminException raised when there is nothing to drop is ignored.
            try { admin.DropDatabase(); } catch (AdminException) { }
            admin.CreateDatabase();
            // The tests use the owner login rather than sa, so they work within the owner's
            // rights.
            Database = new Database(Model, Server, Name, Owner, OwnerPassword, DatabaseProvider.SqlServer);

            // The eight-character random suffix gives each run its own working folder.
            string work = Path.Combine(Path.GetTempPath(), "data-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Copy(bin, work, "Config");
            // The server listens on the first Fusion port nothing else uses, and this process's client tries that one first.
            m_server = new FusionServer(work, FusionPort(), bin: bin);

            Client = new FusionClient("localhost");
            // The assertion message carries the server's console output, so a failed start shows
            // the reason.
            Assert.True(Client.Connect(), Output);
            Assert.True(Client.Logon("Administrator", ""), Client.Errors.LatestErrorString);
        }

        public Model Model { get; }
        public Database Database { get; }
        public string WorkDir => m_server.WorkDir;
        public FusionClient Client { get; }
        public string Output => m_server.Output;

        public IMessage Send(string service, string method, params object[] pairs) => Client.SendRequestMessage(Body(pairs), service, method, 30000);

        public void Dispose()
        {
            Client.Disconnect();
            m_server.Dispose();
            // The database is dropped only after the server has stopped. An AdminException is
            // ignored here too, so a database that is already gone does not fail the teardown.
            try { new Admin(Model, Server, Name, SaPassword, OwnerPassword) { Owner = Owner }.DropDatabase(); } catch (AdminException) { }
        }
    }
}
