/*
 * Checks that xSQLController.Parse returns one StoredProcedure per CREATE PROCEDURE, matches
 * keywords in any case, and keeps parsing after an invalid procedure, marking it with Valid false
 * and a message in Errors.
 */
using System.Collections;
using Xunit;

namespace Sage.Data.Pervasive.Tests
{
	public class xSQLParseTests
	{
		[Fact]
		public void ParseGivesOneProcedureEachAndGoesOnAfterAnError()
		{
			ArrayList sps=new xSQLController().Parse(
				"create procedure a () as selec * from T; " +
				"Create Procedure b (@x System.Int32) As Select ID, T.NAME From T, U Where (ID = @x Or NAME <> 'it''s') ; " +
				"CREATE PROCEDURE c () AS DELETE FROM T WHERE ID = 1 extra");
			Assert.Equal(3, sps.Count);
			// a fails on the misspelled keyword, b shows mixed-case keywords, a doubled quote
			// inside text and a parenthesised OR, and c fails on the trailing word "extra".
			StoredProcedure a=(StoredProcedure)sps[0], b=(StoredProcedure)sps[1], c=(StoredProcedure)sps[2];
			Assert.False(a.Valid);
			Assert.Equal("expected SELECT, INSERT, UPDATE or DELETE at position 25 near 'selec'.", a.Errors);
			Assert.True(b.Valid);
			// Select fields keep their qualifier as written, such as T.NAME, and table names keep
			// FROM order.
			Assert.Equal(new object[] { "b", "ID", "T.NAME", "T", "U" }, new object[] { b.Name, b.SelectFields[0], b.SelectFields[1], b.TableNames[0], b.TableNames[1] });
			Assert.False(c.Valid);
			Assert.StartsWith("expected the end of the procedure", c.Errors);
		}
	}
}
