/*
 * Checks that transactions on a connection act on the in-memory tables behind its DataBridge
 * without touching the database file, and that tsDbDataParameter derives its DbType from its value
 * or declared type and reports misuse through tsDbDataParameterException.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace Sage.Data.Pervasive.Tests
{
	public class TransactionAndParameterTests
	{
		[Fact]
		public void TransactionRollsBackAndCommitsThroughTheBridge()
		{
			tsDbConnection connection=Sample.Open();
			// The file text is kept to show later that even a commit leaves database.xml
			// unchanged.
			string before=File.ReadAllText(Sample.Path);
			tsDbTransaction transaction=connection.BeginTransaction();
			connection.DataBridge.GetTable("CUS_DATA_CUSTOMERS").Rows[0]["NAME"]="Changed";
			transaction.Rollback();
			Assert.Equal("Acme Ltd", connection.DataBridge.GetTable("CUS_DATA_CUSTOMERS").Rows[0]["NAME"]);

			transaction=connection.BeginTransaction();
			connection.DataBridge.GetTable("CUS_DATA_CUSTOMERS").Rows[0]["NAME"]="Changed";
			transaction.Commit();
			Assert.Equal("Changed", connection.DataBridge.GetTable("CUS_DATA_CUSTOMERS").Rows[0]["NAME"]);
			// After Commit the edit is visible through the bridge, yet the file on disk is
			// byte-for-byte the same text.
			Assert.Equal(before, File.ReadAllText(Sample.Path));
		}

		[Fact]
		public void ParametersAreFoundByNameAndTypedByValue()
		{
			tsDbCommand command=new tsDbCommand();
			command.Parameters.Add(new tsDbDataParameter("@id", 5));
			command.Parameters.Add(new tsDbDataParameter("@balance", 1.5m));
			// Lookup by name uses the full "@" name; an int value maps to Int32 and a decimal to
			// Decimal.
			Assert.Equal(DbType.Int32, command.Parameters["@id"].DbType);
			Assert.Equal(DbType.Decimal, command.Parameters["@balance"].DbType);
			tsDbDataParameter total=new tsDbDataParameter("@total", typeof(long), 0, "TOTAL", ParameterDirection.Output, DataRowVersion.Current);
			total.Value=5;
			// The clone keeps Direction and the Int64 taken from the typeof(long) argument, even
			// though Value was set to an int.
			tsDbDataParameter clone=(tsDbDataParameter)total.Clone();
			Assert.Equal(new object[] { ParameterDirection.Output, DbType.Int64 }, new object[] { clone.Direction, clone.DbType });
			// A name without "@" throws with a hint; TimeSpan is rejected only when DbType is
			// read, not at construction.
			Assert.Contains("Did you forget the @?", Assert.Throws<tsDbDataParameterException>(() => command.Parameters["id"]).Message);
			Assert.Contains("Unsupported type: TimeSpan", Assert.Throws<tsDbDataParameterException>(() => new tsDbDataParameter("@t", TimeSpan.Zero).DbType).Message);
		}
	}
}
