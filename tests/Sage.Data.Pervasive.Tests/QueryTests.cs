/*
 * Exercises the query path of tsDbCommand against the sample database: parameterised text queries,
 * scalar reads, two-table joins, operator precedence in WHERE conditions, TableDirect reads and
 * the errors raised for bad SQL or unknown names. Each test opens its own connection through
 * Sample.Open and builds commands with Sample.Command. Sample.Column reads one column across every
 * row, so each expected result is an ArrayList in read order.
 */
using System.Collections;
using System.Data;
using Xunit;

namespace Sage.Data.Pervasive.Tests
{
	public class QueryTests
	{
		[Fact]
		public void SelectWithParameterReadsMatchingRows()
		{
			tsDbConnection connection=Sample.Open();
			tsDbCommand select=Sample.Command(connection, CommandType.Text, "select ID, NAME from CUS_DATA_CUSTOMERS where STATUS = @status",
				new tsDbDataParameter("@status", "A"));
			// Rows with STATUS 'A' are expected as IDs 1 then 3, so rows come back in table order.
			Assert.Equal(new ArrayList { 1, 3 }, Sample.Column(select, 0));

			tsDbCommand scalar=Sample.Command(connection, CommandType.Text, "SELECT NAME FROM CUS_DATA_CUSTOMERS WHERE ID = @id",
				new tsDbDataParameter("@id", 2));
			// ExecuteScalar gives the first column of the first matching row, here the NAME of ID
			// 2.
			Assert.Equal("Brown & Sons", scalar.ExecuteScalar());
		}

		[Fact]
		public void SelectJoinsTwoTables()
		{
			tsDbCommand join=Sample.Command(Sample.Open(), CommandType.Text,
				"SELECT CUS_DATA_CUSTOMERS.NAME, AMOUNT FROM CUS_DATA_CUSTOMERS, ORD_DATA_ORDERS WHERE CUSTOMER_ID = ID AND AMOUNT < 600");
			// CUSTOMER_ID, ID and AMOUNT are unqualified and must resolve across both tables;
			// exactly two joined rows are expected.
			IDataReader reader=join.ExecuteReader();
			Assert.True(reader.Read());
			Assert.Equal("Acme Ltd", reader.GetString(0));
			Assert.Equal(500m, reader.GetDecimal(1));
			Assert.True(reader.Read());
			Assert.Equal("Carter Supplies", reader.GetString(0));
			Assert.False(reader.Read());

			reader=Sample.Command(join.Connection, CommandType.Text,
				"SELECT * FROM CUS_DATA_CUSTOMERS, ORD_DATA_ORDERS WHERE ORD_DATA_ORDERS.CUSTOMER_ID = CUS_DATA_CUSTOMERS.ID").ExecuteReader();
			// With SELECT * the columns of both tables are concatenated, 7 in all, and each name
			// is qualified by its table, so column 1 is the customer NAME and column 6 the order
			// AMOUNT.
			Assert.Equal(new object[] { 7, "CUS_DATA_CUSTOMERS.NAME", "ORD_DATA_ORDERS.AMOUNT" }, new object[] { reader.FieldCount, reader.GetName(1), reader.GetName(6) });
		}

		[Fact]
		public void ConditionsJoinAndBeforeOrUnlessParenthesized()
		{
			tsDbConnection connection=Sample.Open();
			// AND binds tighter than OR, so this reads as STATUS = 'H' OR (STATUS = 'A' AND
			// BALANCE > 1000) and yields IDs 1 and 2.
			Assert.Equal(new ArrayList { 1, 2 }, Sample.Column(Sample.Command(connection, CommandType.Text,
				"SELECT ID FROM CUS_DATA_CUSTOMERS WHERE STATUS = 'H' OR STATUS = 'A' AND BALANCE > 1000"), 0));
			// The parentheses make OR apply first, and the balance test now filters both statuses,
			// yielding IDs 2 and 3.
			Assert.Equal(new ArrayList { 2, 3 }, Sample.Column(Sample.Command(connection, CommandType.Text,
				"SELECT ID FROM CUS_DATA_CUSTOMERS WHERE (STATUS = 'H' OR STATUS = 'A') AND BALANCE <= 1000"), 0));
		}

		[Fact]
		public void TableDirectReadsTheWholeTable()
		{
			tsDbCommand command=Sample.Command(Sample.Open(), CommandType.TableDirect, "ORD_DATA_ORDERS");
			// TableDirect treats CommandText as a table name and returns every row of it.
			Assert.Equal(new ArrayList { 101, 102, 103 }, Sample.Column(command, 0));
		}

		/// <summary>
		/// Each case pairs bad SQL with a fragment of the expected message; syntax errors, unknown
		/// parameters, tables and columns all surface as tsDbCommandException.
		/// </summary>
		[Theory]
		[InlineData("SELECT * FORM CUS_DATA_CUSTOMERS", "expected FROM at position 35 near 'FORM'")]
		[InlineData("SELECT * FROM CUS_DATA_CUSTOMERS WHERE NAME = 'Acme", "unterminated text")]
		[InlineData("SELECT * FROM CUS_DATA_CUSTOMERS WHERE ID = @nope", "unknown parameter")]
		[InlineData("SELECT * FROM NO_SUCH_TABLE", "unknown table 'NO_SUCH_TABLE' in procedure sp")]
		[InlineData("SELECT ID, NO_SUCH_COLUMN FROM CUS_DATA_CUSTOMERS", "unknown column 'NO_SUCH_COLUMN' in procedure sp")]
		public void BadSqlAndUnknownNamesAreCommandErrors(string sql, string error)
		{
			// Building the command succeeds; the error appears only when ExecuteReader runs.
			tsDbCommand command=Sample.Command(Sample.Open(), CommandType.Text, sql);
			tsDbCommandException e=Assert.Throws<tsDbCommandException>(() => command.ExecuteReader());
			Assert.Contains(error, e.Message);
		}

		[Fact]
		public void CommandWithoutConnectionIsAnError()
		{
			tsDbCommand command=new tsDbCommand();
			command.CommandText="SELECT * FROM CUS_DATA_CUSTOMERS";
			// Valid SQL still fails on execution with tsDbCommandException when the command has no
			// connection.
			Assert.Throws<tsDbCommandException>(() => command.ExecuteNonQuery());
		}
	}
}
