/*
 * Tests tsDbConnection: reading the connection string, open and closed state, ChangeDatabase, and
 * the FileNotFoundException for a missing database.
 */
using System.Data;
using System.IO;
using Xunit;

namespace Sage.Data.Pervasive.Tests
{
	public class ConnectionTests
	{
		[Fact]
		public void OpensByConnectionStringChangesDatabaseAndCloses()
		{
			tsDbConnection connection=new tsDbConnection();
			// Database reports the dbq value; the other keys are accepted alongside it.
			connection.ConnectionString="dbq="+Sample.Path+";provider=Pervasive;uid=demo;pwd=demo;rls=false;do_compatibility_check=true";
			connection.Open();
			Assert.Equal(ConnectionState.Open, connection.State);
			Assert.Equal(Sample.Path, connection.Database);

			string copy=Path.GetTempFileName();
			File.Copy(Sample.Path, copy, true);
			// Switches to a temporary copy of the sample, whose tables are then visible through
			// the bridge.
			connection.ChangeDatabase(copy);
			Assert.Equal(copy, connection.Database);
			Assert.Contains("CUS_DATA_CUSTOMERS", connection.DataBridge.GetTableNames());

			connection.Close();
			Assert.Equal(ConnectionState.Closed, connection.State);

			// Values are split at their first "=" only, so "dbq=a=b.xml" gives "a=b.xml", read
			// without opening.
			connection.ConnectionString="dbq=a=b.xml;pwd=p=q";
			Assert.Equal("a=b.xml", connection.Database);
		}

		[Fact]
		public void MissingDatabaseIsAnError()
		{
			tsDbConnection connection=new tsDbConnection();
			connection.ConnectionString="dbq=no-such-database.xml";
			FileNotFoundException e=Assert.Throws<FileNotFoundException>(() => connection.Open());
			Assert.Contains("no-such-database.xml", e.Message);
			// A failed Open leaves the connection Closed.
			Assert.Equal(ConnectionState.Closed, connection.State);
		}
	}
}
