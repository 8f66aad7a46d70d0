// Stand-in for the Pervasive data engine's bridge: the real one can't be had. It keeps a database as one
// DataSet XML file (with its schema), named by the connection string's dbq, and offers the members that
// Sage.Data.Pervasive calls. provider, uid, pwd, RlsActive and DoCompatibilityCheck have no effect here.
using System;
using System.Data;
using System.IO;

namespace Sage.Data.Pervasive
{
	/// <summary>
	/// Options a connection is opened with.
	/// </summary>
	[Flags]
	public enum OpenOptions
	{
		RlsActive=1,
		DoCompatibilityCheck=2,
		WriteCapability=4
	}

	/// <summary>
	/// A field (column) of a table.
	/// </summary>
	public interface ITSFieldInfo
	{
		string Name { get; }
		string Description { get; }
		Type DataType { get; }
		int FieldNumber { get; }
	}

	/// <summary>
	/// A transaction on the bridge's data.
	/// </summary>
	public interface ITSTransaction
	{
		void BeginTransaction();
		void CommitTransaction();
		void RollbackTransaction();
	}

	/// <summary>
	/// The bridge to the data engine.
	/// </summary>
	public interface IDataBridge
	{
		void OpenConnection(string dbName, string provider, string userId, string password, OpenOptions options);
		void CloseConnection();
		string[] GetTableNames();
		ITSFieldInfo[] GetFields(string tableName);
		DataTable GetTable(string tableName);
		void SaveTable(string tableName);
		ITSTransaction GetTransaction();
	}

	/// <summary>
	/// Stand-in bridge over a DataSet XML file.
	/// </summary>
	public class DataBridge : IDataBridge, ITSTransaction
	{
		DataSet _data=null;
		DataSet _remembered=null;
		string _dbName=null;
		OpenOptions _options=0;

		public void OpenConnection(string dbName, string provider, string userId, string password, OpenOptions options)
		{
			if( dbName==null || !File.Exists(dbName) )
			{
				throw new FileNotFoundException("Database not found: "+dbName, dbName);
			}
			_data=new DataSet();
			_data.ReadXml(dbName, XmlReadMode.ReadSchema);
			_data.AcceptChanges();
			_dbName=dbName;
			_options=options;
		}

		public void CloseConnection()
		{
			_data=null;
			_remembered=null;
		}

		public string[] GetTableNames()
		{
			string[] names=new string[_data.Tables.Count];
			for( int i=0; i<names.Length; i++ )
			{
				names[i]=_data.Tables[i].TableName;
			}
			return names;
		}

		public ITSFieldInfo[] GetFields(string tableName)
		{
			DataTable table=GetTable(tableName);
			ITSFieldInfo[] fields=new ITSFieldInfo[table.Columns.Count];
			for( int i=0; i<fields.Length; i++ )
			{
				fields[i]=new FieldInfo(table.Columns[i]);
			}
			return fields;
		}

		public DataTable GetTable(string tableName)
		{
			DataTable table=(_data==null) ? null : _data.Tables[tableName];
			if( table==null )
			{
				throw new ArgumentException("Unknown table: "+tableName);
			}
			return table;
		}

		/// <summary>
		/// Writes the changes made to the table: to the file at once, or at CommitTransaction.
		/// </summary>
		public void SaveTable(string tableName)
		{
			DataTable table=GetTable(tableName);
			if( (_options & OpenOptions.WriteCapability)==0 )
			{
				table.RejectChanges();
				throw new InvalidOperationException("The connection has no write capability.");
			}
			table.AcceptChanges();
			if( _remembered==null )
			{
				_data.WriteXml(_dbName, XmlWriteMode.WriteSchema);
			}
		}

		public ITSTransaction GetTransaction()
		{
			return this;
		}

		public void BeginTransaction()
		{
			_remembered=_data.Copy();
		}

		public void CommitTransaction()
		{
			_remembered=null;
			if( (_options & OpenOptions.WriteCapability)!=0 )
			{
				_data.WriteXml(_dbName, XmlWriteMode.WriteSchema);
			}
		}

		public void RollbackTransaction()
		{
			_data=_remembered;
			_remembered=null;
		}

		/// <summary>
		/// A column of a table as ITSFieldInfo.
		/// </summary>
		class FieldInfo : ITSFieldInfo
		{
			DataColumn _column;

			public FieldInfo(DataColumn column)
			{
				_column=column;
			}

			public string Name { get { return _column.ColumnName; } }
			public string Description { get { return _column.Caption; } }
			public Type DataType { get { return _column.DataType; } }
			public int FieldNumber { get { return _column.Ordinal; } }
		}
	}
}
