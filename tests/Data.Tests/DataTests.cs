/*
 * Checks the data layer and the server's database checks against the shared DataFixture database.
 * The Item table lives for the whole test class, so each test names its rows with its own prefix
 * (R-, M-, W-, T-, D-) and filters or counts by name or key. That way rows written by other tests
 * do not change the results. NewItem builds a row from the model's Item schema, and Insert writes
 * rows through Db.GetWriter, failing with Db.LastError's message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.Admin;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Messaging;
using Xunit;
using static Data.Tests.DataFixture;

namespace Data.Tests
{
    /// <summary>047's data layer and 042's database checks on the SQL Server stand-in.</summary>
    public class DataTests : IClassFixture<DataFixture>
    {
        private readonly DataFixture f;

        public DataTests(DataFixture fixture) { f = fixture; }

        private Database Db => f.Database;

        /// <summary>
        /// An itemNo of 0 lets the insert pick the key. The duplicate-key test reads the stored
        /// ItemNo back after Insert and passes an existing number here to force a clash.
        /// </summary>
        private DataRow NewItem(string name, decimal price, int itemNo = 0)
        {
            DataTable table = Db.CreateDataTable("Item");
            DataRow row = table.NewRow();
            row["ItemNo"] = itemNo;
            row["Name"] = name;
            row["Price"] = price;
            table.Rows.Add(row);
            return row;
        }

        private void Insert(params DataRow[] rows)
        {
            // Each row is asserted on its own, so the first failed insert stops the test and
            // reports its LastError.
            foreach (DataRow row in rows) Assert.True(Db.GetWriter(row).Insert(), Db.LastError?.Message);
        }

        private static string[] Names(DataTable table) => table.Rows.Cast<DataRow>().Select(r => (string)r["Name"]).ToArray();

        [Fact]
        public void FusionSystemTestsLoginsAndRefusesAWrongPassword()
        {
            // Each check sends the fixture's server and database name together with the login and
            // password under test.
            IMessage Test(string method, string login, string password) =>
                f.Send("Fusion.System", method, "dbserver", Server, "dbname", Name, "dblogin", login, "dbpassword", password);

            IMessage reply = Test("TestDbConnection", Owner, OwnerPassword);
            Assert.Equal(0, reply.Head.ErrorCode);
            Assert.True((bool)reply.Body["success"], (string)reply.Body["error"]);
            reply = Test("TestDbConnection", Owner, "wrong");
            // A wrong owner password gives success false and a generic message. Comparing the two
            // values as one array checks both fields in a single assertion.
            Assert.Equal(new object[] { false, "Connection failed." }, new[] { reply.Body["success"], reply.Body["error"] });

            reply = Test("TestDbAdminConnection", "sa", SaPassword);
            Assert.True((bool)reply.Body["success"], (string)reply.Body["error"]);
            // The owner login may use its database but neither is sysadmin nor may create databases.
            reply = Test("TestDbAdminConnection", Owner, OwnerPassword);
            Assert.Equal(new object[] { false, "Not enough privilege to create tables." }, new[] { reply.Body["success"], reply.Body["error"] });
            reply = Test("TestDbAdminConnection", "sa", "wrong");
            // A wrong sa password is reported as failing the privilege check, not with a
            // connection error.
            Assert.Equal(new object[] { false, "Unable to determine if the user has enough privilege" }, new[] { reply.Body["success"], reply.Body["error"] });
        }

        [Fact]
        public void ReaderScalarAndNonQueryRunWithParameters()
        {
            Insert(NewItem("R-a", 3m), NewItem("R-b", 3m), NewItem("R-c", 3m));
            // Three rows match R-%, but only R-a and R-b come back, so the leading 2 caps the
            // result at the first two rows in name order.
            using (Reader reader = Db.GetReader(2, "SELECT Name FROM Item WHERE Name LIKE @p ORDER BY Name", "@p", "R-%"))
                Assert.Equal(new[] { "R-a", "R-b" }, Names(reader.GetDataTable("Items")));
            Assert.Equal(3, Convert.ToInt32(Db.ExecuteScalar("SELECT COUNT(*) FROM Item WHERE Name LIKE @p", "@p", "R-%")));
            // Only R-a and R-c are in the IN list, so 2 rows are affected. R-c's price of 3
            // doubles to 6, which the next line checks.
            Assert.Equal(2, Db.ExecuteNonQuery("UPDATE Item SET Price = Price * 2 WHERE Name IN (@a, @c)", "@a", "R-a", "@c", "R-c"));
            Assert.Equal(6m, (decimal)Db.ExecuteScalar("SELECT Price FROM Item WHERE Name = @n", "@n", "R-c"));
            Guid id = Guid.NewGuid();
            // A Guid parameter is echoed back by the server and compared through ToString.
            Assert.Equal(id.ToString(), Db.ExecuteScalar("SELECT @g", "@g", id).ToString());
        }

        [Fact]
        public void ModelTablesAndNamedQueriesAreRead()
        {
            Insert(NewItem("M-saw", 12.5m), NewItem("M-nail", 0.25m), NewItem("M-glue", 4m));
            // The lookup is by Name, but "@cols" limits the columns read to ItemNo and Price. Name
            // itself therefore comes back null even though it was the filter.
            using (Reader reader = Db.GetReader("Item", "Name", "M-saw", "@cols", new[] { "ItemNo", "Price" }))
            {
                Assert.True(reader.Read());
                Assert.Equal(12.5m, reader["Price"]);
                Assert.Null(reader["Name"]);
            }
            // A List value acts as an IN set. "x'y" contains a quote and matches nothing, so only
            // saw (12.5) and nail (0.25) return, sorted by Price descending.
            using (Reader reader = Db.GetReader("Item", "Name", new List<string> { "M-saw", "M-nail", "x'y" }, "@sort", "Price DESC"))
                Assert.Equal(new[] { "M-saw", "M-nail" }, Names(reader.GetDataTable("Items")));
            // Glue (4) and nail (0.25) cost less than 5 and come back in name order. The R- rows
            // at price 3 would also match, which is why the result is filtered by the M- prefix.
            using (Reader reader = Db.GetReader("qryCheaperThan", "@Price", 5m))
                Assert.Equal(new[] { "M-glue", "M-nail" }, Names(reader.GetDataTable("Items")).Where(n => n.StartsWith("M-")));
            // A filter with OR and a column filter: the column filter holds for the whole filter.
            using (Reader reader = Db.GetReader("Item", "@filter", "Name = @a OR Name = @b", "@a", "M-saw", "@b", "M-glue", "Price", 4m))
                Assert.Equal(new[] { "M-glue" }, Names(reader.GetDataTable("Items")));
            // Parameters of the types Text and Unknown.
            using (Reader reader = Db.GetReader("qryNamed", "@Name", "M-saw", "@Other", "M-nail"))
                Assert.Equal(new[] { "M-nail", "M-saw" }, Names(reader.GetDataTable("Items")));
        }

        [Fact]
        public void WriterInsertsWithAKeyFromGetKeyThenUpdatesAndDeletes()
        {
            // GetKey runs the model's GetKey procedure for the Item sequence, and its first result
            // is positive.
            int key = Db.GetKey("Item");
            Assert.True(key > 0);
            // A row of a table read back from the server, as the shop's SaveUser has it: NOT NULL columns default to a value.
            DataTable table;
            // No row has ItemNo -1, so this yields an empty table carrying the server's column
            // definitions, into which the new row goes.
            using (Reader reader = Db.GetReader("Item", "ItemNo", -1))
                table = reader.GetDataTable("Item");
            DataRow row = table.NewRow();
            row["Name"] = @"C:\Business\W-hammer.txt";
            row["Price"] = 10m;
            table.Rows.Add(row);
            Insert(row);
            // The insert took the next key, key + 1, rather than reusing the one GetKey returned
            // above. It also accepted the row, leaving it Unchanged.
            Assert.Equal(key + 1, row["ItemNo"]);
            Assert.Equal(DataRowState.Unchanged, row.RowState);

            row["Price"] = 11.5m;
            Assert.True(Db.GetWriter(row).Update(), Db.LastError?.Message);
            Assert.Equal(11.5m, (decimal)Db.ExecuteScalar("SELECT Price FROM Item WHERE ItemNo = @n", "@n", key + 1));
            // LastUpdate is a DateTime after the update even though the test never set it.
            Assert.IsType<DateTime>(Db.ExecuteScalar("SELECT LastUpdate FROM Item WHERE ItemNo = @n", "@n", key + 1));
            // Text is stored as it was given (MariaDB runs with NO_BACKSLASH_ESCAPES): no backslash doubled.
            Assert.Equal(@"C:\Business\W-hammer.txt", Db.ExecuteScalar("SELECT Name FROM Item WHERE ItemNo = @n", "@n", key + 1));

            // Delete removes the row by its key, and the count for that key drops to 0.
            Assert.True(Db.GetWriter(row).Delete(), Db.LastError?.Message);
            Assert.Equal(0, Convert.ToInt32(Db.ExecuteScalar("SELECT COUNT(*) FROM Item WHERE ItemNo = @n", "@n", key + 1)));
        }

        [Fact]
        public void ARolledBackTransactionLeavesNothingAndADuplicateKeyIsRecognised()
        {
            // The row is visible inside the transaction and gone once EndTransaction(false) rolls
            // it back.
            Assert.True(Db.BeginTransaction());
            Insert(NewItem("T-rolled back", 1m));
            Assert.Equal(1, Convert.ToInt32(Db.ExecuteScalar("SELECT COUNT(*) FROM Item WHERE Name = @n", "@n", "T-rolled back")));
            Db.EndTransaction(false);
            Assert.Equal(0, Convert.ToInt32(Db.ExecuteScalar("SELECT COUNT(*) FROM Item WHERE Name = @n", "@n", "T-rolled back")));

            DataRow first = NewItem("D-first", 1m);
            Insert(first);
            // Reusing first's stored ItemNo makes the insert fail, and LastError classifies that
            // failure as a duplicate key.
            Assert.False(Db.GetWriter(NewItem("D-again", 1m, (int)first["ItemNo"])).Insert());
            Assert.True(Db.LastError.IsDuplicateKey(), Db.LastError?.Message);
            // A failing statement returns -1 and sets LastError, which in this case is not
            // classified as a duplicate key.
            Assert.Equal(-1, Db.ExecuteNonQuery("UPDATE NoSuchTable SET Price = 1"));
            Assert.NotNull(Db.LastError);
            Assert.False(Db.LastError.IsDuplicateKey());
        }

        [Fact]
        public void AdminCreatesUpgradesAndDropsADatabaseFromAModel()
        {
            // A separate database name and owner keep this test away from the fixture's database.
            const string name = "DataTestsAdmin", owner = "dtadmin", password = "Dt.admin.1";
            var admin = new Admin(LoadModel(owner), Server, name, SaPassword, password) { Owner = owner };
            try { admin.DropDatabase(); } catch (AdminException) { }
            admin.CreateDatabase();
            // Creating a database that already exists throws AdminException.
            Assert.Throws<AdminException>(() => admin.CreateDatabase());

            var db = new Database(admin.Model, Server, name, owner, password, DatabaseProvider.SqlServer);
            // The new database has no sequence row yet, so GetKey inserts one and returns 1.
            Assert.Equal(1, db.GetKey("Item"));
            Assert.Equal(1, db.ExecuteNonQuery("INSERT INTO Item (ItemNo, Name, Price) VALUES (1, 'old', 2)"));

            // The upgrade adds a NOT NULL Stock column. The existing row reads 0 for it, and the
            // KeySequence row survives, so the next key is 2.
            new Admin(LoadModel(owner, "<ColDef Name=\"Stock\" Type=\"Int32\" Null=\"false\" />"), Server, name, SaPassword, password) { Owner = owner }
                .CreateOrUpgradeDatabase();
            Assert.Equal(0, Convert.ToInt32(db.ExecuteScalar("SELECT Stock FROM Item WHERE ItemNo = 1")));
            Assert.Equal(2, db.GetKey("Item"));

            Assert.True(admin.DropDatabase());
            // Pooling=false forces a real connection attempt. Error 4060 is SQL Server's "cannot
            // open database" error, which shows the database is gone.
            var ex = Assert.Throws<SqlException>(() =>
                new SqlConnection("Data Source=" + Server + ";Initial Catalog=" + name + ";User ID=sa;Password=" + SaPassword + ";Pooling=false").Open());
            Assert.Equal(4060, ex.Number);
        }
    }
}
