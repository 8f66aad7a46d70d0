/*
 * Connects with fixed credentials, prints each name the stored procedure returns, then runs a
 * parameterized query and prints each matching customer row.
 */
using System;
using System.Data;
using Sage.Data.Pervasive;

namespace Example
{
	/// <summary>
	/// Opens the sample database, lists its tables and prints the customers with a balance over 100.
	/// </summary>
	class Program
	{
		static void Main()
		{
			tsDbConnection connection=new tsDbConnection();
			connection.ConnectionString="dbq=sample/database.xml;uid=demo;pwd=demo";
			connection.Open();

			tsDbCommand tables=connection.CreateCommand();
			// Makes CommandText a procedure name rather than SQL text.
			tables.CommandType=CommandType.StoredProcedure;
			tables.CommandText="sp_getTableNames";
			IDataReader reader=tables.ExecuteReader();
			Console.WriteLine("Tables:");
			while( reader.Read() )
			{
				Console.WriteLine("  "+reader.GetString(0));
			}

			tsDbCommand select=connection.CreateCommand();
			select.CommandText="SELECT ID, NAME, BALANCE FROM CUS_DATA_CUSTOMERS WHERE BALANCE > @minimum";
			// The name must match @minimum in the query text.
			select.Parameters.Add(new tsDbDataParameter("@minimum", 100m));
			reader=select.ExecuteReader();
			Console.WriteLine("Customers with a balance over 100:");
			while( reader.Read() )
			{
				// Ordinals 0 to 2 follow the SELECT list order, so reordering columns means
				// changing these getters.
				Console.WriteLine("  {0} {1} {2}", reader.GetInt32(0), reader.GetString(1), reader.GetDecimal(2));
			}
			connection.Close();
		}
	}
}
