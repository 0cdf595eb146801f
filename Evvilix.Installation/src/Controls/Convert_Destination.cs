namespace Evvilix.Installation
{
	/// <summary>
	/// The eShop database whose web users receive the logins; the same fields and test as the
	/// source step.
	/// </summary>
	public class Convert_Destination : Convert_Source
	{
		public Convert_Destination()
		{
			Name = "Convert_Destination";
			Header = "Destination database";
			Summary = "The eShop database whose web users receive the logins.";
		}

		protected override string PreviousControl
		{
			get { return "Convert_Source"; }
		}

		protected override string NextControl
		{
			get { return "Convert_Fields"; }
		}

		protected override bool Test(string server, string database, bool integrated, string username, string password)
		{
			Converter.DstServer = server;
			Converter.DstDatabase = database;
			Converter.DstIntegrated = integrated;
			Converter.DstUsername = username;
			Converter.DstPassword = password;
			return Converter.TestDestinationConnection();
		}
	}
}
