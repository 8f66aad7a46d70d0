/*
 * A hand-written stored procedure with the shape xSQLController generates: __param-prefixed
 * parameters, then the IDataBridge and an out recordsAffected, returning a DataSet. Its attributes
 * name its table and columns for metadata lookups.
 */
using System.Data;

namespace Sage.Data.Pervasive.Tests
{
	/// <summary>
	/// A caller's own compiled stored procedures, run as "dll;class;method".
	/// </summary>
	public class CustomerProcedures
	{
		[StoredProcedureTableName("CUS_DATA_CUSTOMERS"), StoredProcedureColumns("ID,NAME")]
		public static DataSet CustomerName(int __paramID, IDataBridge dataBridge, out int recordsAffected)
		{
			DataTable result=new DataTable("CUS_DATA_CUSTOMERS");
			result.Columns.Add("ID", typeof(int));
			result.Columns.Add("NAME", typeof(string));
			// The filter expression is "ID=" followed by the parameter, for example "ID=1".
			foreach( DataRow row in dataBridge.GetTable("CUS_DATA_CUSTOMERS").Select("ID="+__paramID) )
			{
				result.Rows.Add(row["ID"], row["NAME"]);
			}
			DataSet dataSet=new DataSet();
			dataSet.Tables.Add(result);
			recordsAffected=result.Rows.Count;
			return dataSet;
		}
	}
}
