/*
 * Tests the data reader behind text SELECT commands: typed getters, DBNull, the exceptions for a
 * bad index or type, and the schema table with the data dictionary's column details for one table
 * and for several.
 */
using System;
using System.Data;
using Xunit;

namespace Sage.Data.Pervasive.Tests
{
	public class DataReaderTests
	{
		/// <summary>
		/// Returns the reader for one customer from a parameterized SELECT *, before its first
		/// Read.
		/// </summary>
		static IDataReader Customer(int id)
		{
			return Sample.Command(Sample.Open(), CommandType.Text, "SELECT * FROM CUS_DATA_CUSTOMERS WHERE ID = @id",
				new tsDbDataParameter("@id", id)).ExecuteReader();
		}

		[Fact]
		public void ReadsTypedValues()
		{
			IDataReader reader=Customer(1);
			Assert.True(reader.Read());
			// SELECT * gives the four columns ID, NAME, BALANCE and STATUS, in table order.
			Assert.Equal(4, reader.FieldCount);
			Assert.Equal(1, reader.GetInt32(0));
			Assert.Equal("Acme Ltd", reader.GetString(1));
			Assert.Equal(1250.50m, reader.GetDecimal(reader.GetOrdinal("BALANCE")));
			Assert.Equal(typeof(decimal), reader.GetFieldType(2));
			Assert.Equal("STATUS", reader.GetName(3));
			Assert.Equal('A', reader.GetChar(3));
			Assert.False(reader.IsDBNull(1));
			// Only one customer has ID 1, so a second Read returns false.
			Assert.False(reader.Read());

			tsDbConnection connection=Sample.Open();
			// NAME is cleared in the bridge's in-memory table, not in the file, and the next
			// command on that connection sees the change.
			connection.DataBridge.GetTable("CUS_DATA_CUSTOMERS").Rows[1]["NAME"]=DBNull.Value;
			reader=Sample.Command(connection, CommandType.Text, "SELECT NAME FROM CUS_DATA_CUSTOMERS WHERE ID = 2").ExecuteReader();
			Assert.True(reader.Read());
			Assert.True(reader.IsDBNull(0));
		}

		[Fact]
		public void GettersRejectBadIndexesAndTypes()
		{
			IDataReader reader=Customer(1);
			reader.Read();
			// Index 4 is one past the four columns, and GetDateTime on the int ID column is a type
			// error.
			Assert.Equal("index out of range.", Assert.Throws<tsDataReaderException>(() => reader.GetInt32(4)).Message);
			Assert.Equal("invalid data type.", Assert.Throws<tsDataReaderException>(() => reader.GetDateTime(0)).Message);
		}

		[Fact]
		public void SchemaTableCarriesTheDataDictionarysDetails()
		{
			DataTable schema=Customer(4).GetSchemaTable();
			Assert.Equal("CUS_DATA_CUSTOMERS", schema.TableName);
			DataRow id=schema.Rows[0], name=schema.Rows[1], balance=schema.Rows[2], status=schema.Rows[3];
			// ID is the key column with size 4, NAME is required with size 30, BALANCE is signed
			// with 2 decimal places, and STATUS is a choice column whose ListData holds 3 entries.
			Assert.Equal(new object[] { "ID", typeof(int), true, 4 }, new object[] { id["ColumnName"], id["DataType"], id["IsKeyColumn"], id["ColumnSize"] });
			Assert.Equal(new object[] { false, true, 30 }, new object[] { name["IsKeyColumn"], name["Required"], name["ColumnSize"] });
			Assert.Equal(new object[] { 2, true }, new object[] { balance["NumericDecimalPlaces"], balance["NumericSigned"] });
			Assert.Equal(true, status["AlphaChoice"]);
			DataTable list=((DataSet)status["ListData"]).Tables[0];
			Assert.Equal(new object[] { "H", "On hold" }, new object[] { list.Rows[1]["Abbreviation"], list.Rows[1]["Description"] });
			Assert.Equal(3, list.Rows.Count);

			// a column the dictionary does not hold as written gets no details, the others still do
			schema=Sample.Command(Sample.Open(), CommandType.Text, "SELECT ID, name FROM CUS_DATA_CUSTOMERS").ExecuteReader().GetSchemaTable();
			// ID as written still gets its size of 4, even though "name" in lowercase gets no
			// details.
			Assert.Equal(4, schema.Rows[0]["ColumnSize"]);
		}

		[Fact]
		public void SchemaTableOfSeveralTablesTakesEachColumnsDetailsFromItsOwnTable()
		{
			DataTable schema=Sample.Command(Sample.Open(), CommandType.Text,
				"SELECT NAME, AMOUNT FROM CUS_DATA_CUSTOMERS, ORD_DATA_ORDERS WHERE ID = CUSTOMER_ID").ExecuteReader().GetSchemaTable();
			DataRow name=schema.Rows[0], amount=schema.Rows[1];
			// With two tables, columns are named table.column, and each takes its size and details
			// from its own table's entry.
			Assert.Equal(new object[] { "CUS_DATA_CUSTOMERS.NAME", 30, true }, new object[] { name["ColumnName"], name["ColumnSize"], name["Required"] });
			Assert.Equal(new object[] { "ORD_DATA_ORDERS.AMOUNT", 8, 2 }, new object[] { amount["ColumnName"], amount["ColumnSize"], amount["NumericDecimalPlaces"] });
		}
	}
}
