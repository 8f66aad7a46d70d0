/*
 * Tests stored procedure commands: the built-in sp_ procedures that list tables, field definitions
 * and a caller's procedures, and procedures supplied by this test assembly, either compiled in
 * CustomerProcedures or read from the embedded Procedures.sql resource. A caller procedure is
 * named by one semicolon-separated string holding the assembly path, then a class name or "stream"
 * plus a resource name, then the procedure name.
 */
using System.Collections;
using System.Data;
using Xunit;

namespace Sage.Data.Pervasive.Tests
{
	public class StoredProcedureTests
	{
		/// <summary>
		/// Assembly path and class name joined by ';'; tests append ";ProcedureName" to address one
		/// procedure.
		/// </summary>
		static readonly string Caller=typeof(CustomerProcedures).Assembly.Location+";Sage.Data.Pervasive.Tests.CustomerProcedures";

		[Fact]
		public void SystemProceduresDescribeTheDatabase()
		{
			tsDbConnection connection=Sample.Open();
			// The two data tables are expected first, then the three dictionary tables.
			Assert.Equal(new ArrayList { "CUS_DATA_CUSTOMERS", "ORD_DATA_ORDERS", "DATA_DCT_FILE_DEFS", "DATA_DCT_FIELD_DEFS", "DATA_DCT_ITEM_ALPHAS" },
				Sample.Column(Sample.Command(connection, CommandType.StoredProcedure, "sp_getTableNames"), 0));

			IDataReader fields=Sample.Command(connection, CommandType.StoredProcedure, "sp_getFieldDefinitions",
				new tsDbDataParameter("@TableName", "CUS_DATA_CUSTOMERS")).ExecuteReader();
			// Three reads leave the reader on the third field of CUS_DATA_CUSTOMERS, expected to
			// be BALANCE.
			for( int i=0; i<3; i++ )
			{
				fields.Read();
			}
			// Every column is compared as returned, so the fourth value is the string "2", not a
			// number.
			Assert.Equal(new object[] { "BALANCE", "Balance", "System.Decimal", "2" }, new object[] { fields[0], fields[1], fields[2], fields[3] });
		}

		[Fact]
		public void SystemProceduresDescribeACallersProcedures()
		{
			tsDbConnection connection=Sample.Open();
			// The listing for a caller holds its own procedures and also the system ones such as
			// sp_getStoredProcedureMetaInfo.
			ArrayList names=Sample.Column(Sample.Command(connection, CommandType.StoredProcedure, "sp_getStoredProcedureNames",
				new tsDbDataParameter("@StoredProcedureName", Caller+";CustomerName")), 0);
			Assert.Contains((object)"CustomerName", names.ToArray());
			Assert.Contains((object)"sp_getStoredProcedureMetaInfo", names.ToArray());

			IDataReader parameters=Sample.Command(connection, CommandType.StoredProcedure, "sp_getStoredProcedureParameters",
				new tsDbDataParameter("@StoredProcedureName", Caller+";CustomerName")).ExecuteReader();
			// CustomerName is expected to have exactly one parameter, @ID of type System.Int32.
			Assert.True(parameters.Read());
			Assert.Equal("@ID", parameters.GetString(0));
			Assert.Equal("System.Int32", parameters.GetString(1));
			Assert.False(parameters.Read());

			IDataReader metaInfo=Sample.Command(connection, CommandType.StoredProcedure, "sp_getStoredProcedureMetaInfo",
				new tsDbDataParameter("@StoredProcedureName", Caller+";CustomerName")).ExecuteReader();
			Assert.True(metaInfo.Read());
			Assert.Equal("CUS_DATA_CUSTOMERS", metaInfo.GetString(0));
			// Meta info gives the table read and the selected columns joined by commas without
			// spaces.
			Assert.Equal("ID,NAME", metaInfo.GetString(1));
		}

		[Fact]
		public void RunsACallersCompiledProcedure()
		{
			tsDbCommand command=Sample.Command(Sample.Open(), CommandType.StoredProcedure, Caller+";CustomerName",
				new tsDbDataParameter("@ID", 3));
			// Column 1 is NAME, matching the ID,NAME column list reported by the meta info.
			Assert.Equal(new ArrayList { "Carter Supplies" }, Sample.Column(command, 1));
		}

		[Fact]
		public void RunsACallersProcedureFromAnEmbeddedResource()
		{
			// The "stream" part selects an embedded resource: after it come the resource name and
			// the procedure inside that resource.
			tsDbCommand command=Sample.Command(Sample.Open(), CommandType.StoredProcedure,
				typeof(CustomerProcedures).Assembly.Location+";stream;Procedures.sql;CustomersByStatus",
				new tsDbDataParameter("@status", "A"));
			Assert.Equal(new ArrayList { "Acme Ltd", "Carter Supplies" }, Sample.Column(command, 1));
		}
	}
}
