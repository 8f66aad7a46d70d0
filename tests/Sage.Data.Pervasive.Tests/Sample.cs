using System;
using System.Collections;
using System.Data;
using System.IO;

namespace Sage.Data.Pervasive.Tests
{
	/// <summary>
	/// The sample database, opened as a caller opens it.
	/// </summary>
	static class Sample
	{
		/// <summary>
		/// The database is looked for next to the test assembly, so database.xml must be copied to
		/// the output folder.
		/// </summary>
		public static readonly string Path=System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database.xml");

		public static tsDbConnection Open()
		{
			tsDbConnection connection=new tsDbConnection();
			// Only dbq is given, and AdapterTests relies on such a connection being refused
			// writes.
			connection.ConnectionString="dbq="+Path;
			connection.Open();
			return connection;
		}

		public static tsDbCommand Command(tsDbConnection connection, CommandType type, string text, params tsDbDataParameter[] parameters)
		{
			tsDbCommand command=connection.CreateCommand();
			command.CommandType=type;
			command.CommandText=text;
			command.Parameters.AddRange(parameters);
			return command;
		}

		/// <summary>
		/// The values of one column of a command's results.
		/// </summary>
		public static ArrayList Column(tsDbCommand command, int column)
		{
			ArrayList values=new ArrayList();
			IDataReader reader=command.ExecuteReader();
			while( reader.Read() )
			{
				// Values are collected as GetValue returns them, boxed, so they compare against
				// ints and strings.
				values.Add(reader.GetValue(column));
			}
			return values;
		}
	}
}
