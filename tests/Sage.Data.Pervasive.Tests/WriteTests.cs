/*
 * Shows that writes through tsDbConnection are refused, while a DataBridge opened with
 * OpenOptions.WriteCapability runs INSERT, UPDATE and DELETE procedures that xSQLController
 * parses, generates and compiles, and those changes persist to the file.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;
using Xunit;

namespace Sage.Data.Pervasive.Tests
{
	public class WriteTests
	{
		[Fact]
		public void WritesThroughAConnectionAreRefused()
		{
			tsDbConnection connection=Sample.Open();
			string before=File.ReadAllText(Sample.Path);
			tsDbCommand delete=Sample.Command(connection, CommandType.Text, "DELETE FROM ORD_DATA_ORDERS WHERE AMOUNT > @amount",
				new tsDbDataParameter("@amount", 0m));
			// The DELETE is refused before any change: the order count stays 3 and the file text
			// is unchanged.
			InvalidOperationException e=Assert.Throws<InvalidOperationException>(() => delete.ExecuteNonQuery());
			Assert.Contains("no write capability", e.Message);
			Assert.Equal(3, connection.DataBridge.GetTable("ORD_DATA_ORDERS").Rows.Count);
			Assert.Equal(before, File.ReadAllText(Sample.Path));
		}

		/// <summary>
		/// Behind the licence gate: a bridge opened with write capability runs xSQL's compiled writes.
		/// </summary>
		[Fact]
		public void CompiledWritesChangeTheRecordsBehindTheGate()
		{
			// Works on a temporary copy so the shared sample file stays as the other tests expect
			// it.
			string copy=Path.GetTempFileName();
			File.Copy(Sample.Path, copy, true);
			DataBridge bridge=new DataBridge();
			bridge.OpenConnection(copy, null, null, null, OpenOptions.WriteCapability);

			xSQLController xsql=new xSQLController();
			// The order is Initialize with the bridge, Parse, GenerateCode, then Compile; the
			// compiled assembly exposes each procedure as a static method of Writes.Procedures.
			xsql.Initialize(bridge);
			ArrayList sps=xsql.Parse(
				"CREATE PROCEDURE AddCustomer (@id System.Int32, @name System.String) AS INSERT INTO CUS_DATA_CUSTOMERS (ID, NAME, BALANCE) VALUES (@id, @name, 42.5);" +
				"CREATE PROCEDURE CloseSmall (@limit System.Decimal) AS UPDATE CUS_DATA_CUSTOMERS SET STATUS = 'C' WHERE BALANCE < @limit;" +
				"CREATE PROCEDURE RemoveClosed () AS DELETE FROM CUS_DATA_CUSTOMERS WHERE STATUS = 'C'");
			xsql.GenerateCode(sps);
			Type procedures=xsql.Compile(sps, "Writes", "Procedures", "", "", "").GetType("Writes.Procedures");

			// Each call reports its affected rows: one insert, then three rows closed and the same
			// three deleted.
			Assert.Equal(1, Run(procedures, "AddCustomer", 5, "Echo Ltd", bridge));
			Assert.Equal(3, Run(procedures, "CloseSmall", 100m, bridge));
			Assert.Equal(3, Run(procedures, "RemoveClosed", bridge));

			DataBridge reopened=new DataBridge();
			// A second bridge opened without write capability reads the copy afresh, proving the
			// writes were saved to the file.
			reopened.OpenConnection(copy, null, null, null, 0);
			DataTable customers=reopened.GetTable("CUS_DATA_CUSTOMERS");
			Assert.Equal(new object[] { 1, 3 }, new object[] { customers.Rows[0]["ID"], customers.Rows[1]["ID"] });
			Assert.Equal(2, customers.Rows.Count);
		}

		/// <summary>
		/// Invokes a static procedure with one extra trailing argument; the method returns null and
		/// fills that last slot, passed by reference, with the affected-row count.
		/// </summary>
		static int Run(Type procedures, string name, params object[] values)
		{
			object[] args=new object[values.Length+1];
			values.CopyTo(args, 0);
			Assert.Null(procedures.GetMethod(name).Invoke(null, args));
			return (int)args[values.Length];
		}
	}
}
