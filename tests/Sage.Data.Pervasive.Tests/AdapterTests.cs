/*
 * Tests the data adapter and the command builder. They cover filling a DataSet from a text SELECT,
 * and an Update refused with "no write capability" that leaves both the bridge's table and the
 * database file unchanged. They also cover the INSERT, UPDATE and DELETE text the builder writes,
 * parameters taken from a "path;class;method" stored procedure, and commands built from a parsed
 * StoredProcedure.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using Xunit;

namespace Sage.Data.Pervasive.Tests
{
	public class AdapterTests
	{
		/// <summary>
		/// Returns an adapter whose SelectCommand comes from Sample.Command with the given
		/// connection, command type and text.
		/// </summary>
		static tsDbDataAdapter Adapter(tsDbConnection connection, CommandType type, string select)
		{
			tsDbDataAdapter adapter=new tsDbDataAdapter();
			adapter.SelectCommand=Sample.Command(connection, type, select);
			return adapter;
		}

		[Fact]
		public void FillsADataSetAndUpdateIsRefusedAtTheGate()
		{
			tsDbConnection connection=Sample.Open();
			tsDbDataAdapter adapter=Adapter(connection, CommandType.Text, "SELECT ID, NAME FROM CUS_DATA_CUSTOMERS");
			DataSet dataSet=new DataSet();
			// Fill returns the number of rows, 4 here, and ID keeps its int type.
			Assert.Equal(4, adapter.Fill(dataSet));
			Assert.Equal("Delta Traders", dataSet.Tables[0].Rows[3]["NAME"]);
			Assert.Equal(typeof(int), dataSet.Tables[0].Columns["ID"].DataType);

			tsDbCommandBuilder builder=new tsDbCommandBuilder();
			builder.DataAdapter=adapter;
			adapter.UpdateCommand=builder.GetUpdateCommand();
			dataSet.Tables[0].Rows[0]["NAME"]="Changed";
			// The file's text is kept so that the refused update can be shown to leave the file
			// unchanged, and not only the in-memory table.
			string before=File.ReadAllText(Sample.Path);
			Exception e=Assert.ThrowsAny<Exception>(() => adapter.Update(dataSet));
			Assert.Contains("no write capability", e.Message);
			Assert.Equal("Acme Ltd", connection.DataBridge.GetTable("CUS_DATA_CUSTOMERS").Rows[0]["NAME"]);
			Assert.Equal(before, File.ReadAllText(Sample.Path));
		}

		[Fact]
		public void BuilderWritesCommandsForATextSelect()
		{
			tsDbCommandBuilder builder=new tsDbCommandBuilder();
			builder.DataAdapter=Adapter(Sample.Open(), CommandType.Text, "SELECT ID, NAME FROM CUS_DATA_CUSTOMERS");
			tsDbCommand insert=builder.GetInsertCommand(), update=builder.GetUpdateCommand(), delete=builder.GetDeleteCommand();
			// The expected text is exact, spacing included. UPDATE and DELETE match a row by all
			// its selected columns through the @Original_ parameters.
			Assert.Equal("insert into CUS_DATA_CUSTOMERS ( ID, NAME)  VALUES( @ID, @NAME)", insert.CommandText);
			Assert.Equal("update CUS_DATA_CUSTOMERS SET  ID=@ID, NAME=@NAME  WHERE  ID=@Original_ID and NAME=@Original_NAME", update.CommandText);
			Assert.Equal("delete from CUS_DATA_CUSTOMERS   WHERE  ID=@Original_ID and NAME=@Original_NAME", delete.CommandText);

			tsDbDataParameter original=update.Parameters["@Original_ID"];
			// An @Original_ parameter reads the Original version of its source column and carries
			// that column's type.
			Assert.Equal(new object[] { typeof(int), "ID", DataRowVersion.Original }, new object[] { original.CoreType, original.SourceColumn, original.SourceVersion });
			Assert.Equal(typeof(string), delete.Parameters["@Original_NAME"].CoreType);
			// Each built command must prepare without throwing.
			insert.Prepare();
			update.Prepare();
			delete.Prepare();
		}

		[Fact]
		public void BuilderTakesParametersOfStoredProcedureCommands()
		{
			tsDbConnection connection=Sample.Open();
			// The command text is the assembly path, class and method joined by ";". The builder
			// then exposes @ID, named after CustomerName's __paramID, with type int and source
			// column ID.
			tsDbDataAdapter adapter=Adapter(connection, CommandType.StoredProcedure,
				typeof(CustomerProcedures).Assembly.Location+";Sage.Data.Pervasive.Tests.CustomerProcedures;CustomerName");
			tsDbCommandBuilder builder=new tsDbCommandBuilder();
			builder.DataAdapter=adapter;
			tsDbDataParameter id=adapter.SelectCommand.Parameters["@ID"];
			Assert.Equal(new object[] { typeof(int), "ID" }, new object[] { id.CoreType, id.SourceColumn });
			// After RefreshSchema there must still be exactly one parameter.
			builder.RefreshSchema();
			Assert.Single(adapter.SelectCommand.Parameters);
		}

		[Fact]
		public void BuilderProcessesAParsedStoredProcedure()
		{
			// A parsed SELECT * that has not been compiled is enough for ProcessStoredProcedure.
			// INSERT then lists every column of the table, and AMOUNT's parameter is decimal.
			StoredProcedure sp=(StoredProcedure)new xSQLController().Parse("CREATE PROCEDURE orders () AS SELECT * FROM ORD_DATA_ORDERS")[0];
			tsDbCommandBuilder builder=new tsDbCommandBuilder();
			builder.ProcessStoredProcedure(sp, Sample.Open());
			Assert.Equal("insert into ORD_DATA_ORDERS ( ORDER_ID, CUSTOMER_ID, AMOUNT)  VALUES( @ORDER_ID, @CUSTOMER_ID, @AMOUNT)",
				builder.GetInsertCommand().CommandText);
			Assert.Equal(typeof(decimal), builder.GetInsertCommand().Parameters["@AMOUNT"].CoreType);
		}
	}
}
