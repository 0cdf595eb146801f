using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using Evvilix.Installation;
using Xunit;

namespace Install.Tests
{
    /// <summary>
    /// The conversion on the SQL Server stand-in (stubs/SqlServer).
    /// </summary>
    public class ConversionTests : IDisposable
    {
        private static readonly string Server = Desktop.Sql;
        private static readonly string SaPassword = Desktop.SaPassword;
        /// <summary>
        /// A random suffix per instance keeps test runs from colliding on database names, e.g.
        /// "ConvT1a2b3c4d" and "ConvT1a2b3c4dEscData".
        /// </summary>
        private readonly string m_Destination = "ConvT" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private string Source
        {
            get { return m_Destination + "EscData"; }
        }

        /// <summary>
        /// xUnit creates one instance per test, so every test gets freshly created databases, and
        /// Dispose drops both.
        /// </summary>
        public ConversionTests()
        {
            Desktop.UseSqlStandIn();
            Execute("master", "CREATE DATABASE " + Source);
            Execute("master", "CREATE DATABASE " + m_Destination);
            Execute(Source, "CREATE TABLE WebUser (ActorNo int, LogonId nvarchar(50), Password nvarchar(100))");
            // Actor 2 has an empty LogonId and actor 4 has no destination user. The assertions
            // below depend on exactly these rows.
            Execute(Source, "INSERT INTO WebUser (ActorNo, LogonId, Password) VALUES (1, 'anna', 'pw1'), (2, '', 'pw2'), (3, 'carl', 'pw3'), (4, 'dora', 'pw4')");
            Execute(m_Destination, "CREATE TABLE WebUser (WebUserNo int, LoginId nvarchar(50), Password nvarchar(100), ActorNo int)");
            // Destination users 10, 20 and 30 are linked to actors 1, 2 and 3 through ActorNo.
            Execute(m_Destination, "INSERT INTO WebUser (WebUserNo, LoginId, Password, ActorNo) VALUES (10, 'a-old', 'x', 1), (20, 'b-old', 'x', 2), (30, 'c-old', 'x', 3)");
        }

        public void Dispose()
        {
            Execute("master", "DROP DATABASE " + Source);
            Execute("master", "DROP DATABASE " + m_Destination);
        }

        private static object Execute(string database, string sql)
        {
            using (var connection = new SqlConnection("Server=" + Server + "; Database=" + database + "; User ID=sa; Password=" + SaPassword))
            {
                connection.Open();
                // ExecuteScalar returns the first column of the first row, or null when there is
                // no row.
                return new SqlCommand(sql, connection).ExecuteScalar();
            }
        }

        private string Destination(int webUserNo)
        {
            // Joining the two columns lets one comparison check both the login id and the
            // password.
            return Execute(m_Destination, "SELECT LoginId + '/' + Password FROM WebUser WHERE WebUserNo = " + webUserNo) as string;
        }

        private static void FillDatabase(BaseControl step, string database)
        {
            Desktop.Find<TextBox>(step, "Server").Text = Server;
            Desktop.Find<TextBox>(step, "Database").Text = database;
            // Integrated security is turned off so that the sa user name and password fields are
            // used.
            Desktop.Find<CheckBox>(step, "Integrated").Checked = false;
            Desktop.Find<TextBox>(step, "Username").Text = "sa";
            Desktop.Find<TextBox>(step, "Password").Text = SaPassword;
        }

        [Fact]
        public void WizardCopiesLoginsByActorNoAndCommits()
        {
            using (var main = new FormMain())
            {
                main.Show();
                // The prerequisites step becomes current only after its check has run, so pump
                // until it does.
                Desktop.Pump(() => main.GetControl("Prerequisites").Enabled);
                Button next = Desktop.Find<Button>(main, "NextButton");
                // Jump straight to the source step, skipping the welcome step.
                main.SetCurrentControl("Convert_Source");
                FillDatabase(main.GetControl("Convert_Source"), Source);
                next.PerformClick();
                Assert.True(main.GetControl("Convert_Destination").Enabled);
                FillDatabase(main.GetControl("Convert_Destination"), m_Destination);
                next.PerformClick();
                Assert.True(main.GetControl("Convert_Fields").Enabled);

                // On the fields step Next starts the conversion, and the summary step becomes
                // current when it ends.
                next.PerformClick();
                Assert.True(Desktop.Pump(() => main.GetControl("Convert_Summary").Enabled));
                // Two rows are replicated: actors 1 and 3.
                Assert.Equal("Done. 2 rows replicated", main.Converter.InstallStatus);
                next.PerformClick();

                Assert.True(main.GetControl("Convert_Final").Enabled);
                Assert.Equal(InstallState.FinishedOk, main.InstallState);
            }
            // Actor 2 has no login id and actor 4 no destination user: both are left out.
            Assert.Equal("anna/pw1", Destination(10));
            Assert.Equal("b-old/x", Destination(20));
            Assert.Equal("carl/pw3", Destination(30));
        }

        [Fact]
        public void PasswordsOnlyIncludeUsersWithoutLoginAndDiscardLeavesTheUsers()
        {
            using (var converter = new Convertor())
            {
                converter.SrcServer = converter.DstServer = Server;
                converter.SrcIntegrated = converter.DstIntegrated = false;
                converter.SrcPassword = converter.DstPassword = SaPassword;
                converter.SrcDatabase = Source;
                converter.DstDatabase = m_Destination;
                converter.WebUserColumns = WebUserColumns.Password;

                // Three source actors have a destination user. With only passwords selected, actor
                // 2's empty login id does not leave it out.
                Assert.Equal(3, converter.BeginConvert());
                converter.DiscardConvert();
            }
            // After DiscardConvert the destination rows keep their earlier values.
            Assert.Equal("a-old/x", Destination(10));
            Assert.Equal("b-old/x", Destination(20));
        }
    }
}
