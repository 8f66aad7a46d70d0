using System;
using System.ComponentModel;
using System.Data;

namespace Sage.Data.Pervasive
{
	/// <summary>
	/// tsDbConnection Class
	/// </summary>
	[ToolboxItem(false)]
	public class tsDbConnection : Component, IDbConnection
	{
		/// <summary>
		/// Properties and Fields
		/// </summary>
		string _connectionString=null;
		string _provider=null;
		string _userid=null;
		string _password=null;
		IDataBridge _dataBridge=null;
		string _dbName=null;
		System.Data.ConnectionState _connectionState=ConnectionState.Closed;
		bool _rlsOn=true;
		bool _do_compatibility_check=false;
		bool _write_capability=false;
		System.ComponentModel.Container components=null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="container"></param>
		public tsDbConnection(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public tsDbConnection()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initialize Components
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Interested parties can reference the connection via this property.
		/// </summary>
		public IDataBridge DataBridge
		{
			get
			{ 
				return _dataBridge;
			}
		}

		/// <summary>
		/// the connection string has all the required info for the connection
		/// and it is cached for later retrieval!
		/// </summary>
		private void ParseConnectionString()
		{
			// be sure we release the bridge
			Close();
			// Only the database name and password are reset. Provider, uid, rls and the other
			// flags keep their earlier values when a new string leaves them out.
			_dbName=null;
			_password=null;

			// Entries are split on ';' and each one only on its first '=', so a value may itself
			// contain '='. Keys are trimmed and lowercased; values are kept as written.
			string[] values = _connectionString.Split(';');
			foreach( string elem in values )
			{
				string[] val = elem.Split(new char[] {'='}, 2);
				string valueName=val[0].Trim().ToLower();
				string valueValue=string.Empty;
				if( val.Length>1 )
				{
					valueValue=val[1];
				}
				switch( valueName )
				{
					case "dbq":
						_dbName=valueValue;
						break;
					case "provider":
						_provider=valueValue;
						break;
					case "uid":
						_userid=valueValue;
						break;
					case "pwd":
						_password=valueValue;
						break;
                    case "rls":
						// An empty or non-boolean value throws FormatException, which passes out
						// of the ConnectionString setter.
						_rlsOn=(bool)Convert.ChangeType(valueValue, typeof(bool));
						break;
					case "do_compatibility_check":
						_do_compatibility_check=(bool)Convert.ChangeType(valueValue, typeof(bool));
						break;
					case "devid":
						// Write capability is on only when devid equals this exact string. A later
						// devid entry with any other value turns it off again.
						_write_capability = (valueValue == "{DEVELOPER-ID-PLACEHOLDER}");
						break;
					default:
						break;
				}
			}
		}

		//
		// IDBConnection Implementation
		//

		/// <summary>
		/// BeginTransaction - Return a transaction Object.
		/// </summary>
		/// <returns></returns>
		public tsDbTransaction BeginTransaction ()
		{
			return (tsDbTransaction)((IDbConnection)this).BeginTransaction();
		}

		/// <summary>
		/// CreateCommand and return a IDbCommand Object.
		/// </summary>
		/// <returns></returns>
		public tsDbCommand CreateCommand ()
		{
			return (tsDbCommand)((IDbConnection)this).CreateCommand();
		}

		/// <summary>
		/// Change the database
		/// </summary>
		/// <param name="databaseName"></param>
		public void ChangeDatabase (string databaseName)
		{
			// Closes the current bridge before the name changes, then reopens it with the same
			// provider and credentials.
			Close();
			_dbName=databaseName;
			Open();
		}

		/// <summary>
		/// BeginTransaction (with isolation) returns a transaction object.
		/// </summary>
		/// <param name="il"></param>
		/// <returns></returns>
		public IDbTransaction BeginTransaction(IsolationLevel il)
		{
			// The isolation level is ignored, so every transaction is begun the same way.
			return BeginTransaction();
		}

		/// <summary>
		/// BeginTransaction
		/// </summary>
		/// <returns></returns>
		IDbTransaction IDbConnection.BeginTransaction()
		{
			tsDbTransaction retObj = new tsDbTransaction();
			retObj.BeginTransaction(this);
			return retObj;
		}

		/// <summary>
		/// State of the connection
		/// </summary>
		public ConnectionState State
		{
			get 
			{
				return _connectionState;
			}
		}

		/// <summary>
		/// Get or set the connection string
		/// </summary>
		public string ConnectionString
		{
			get 
			{
				return _connectionString;
			}
			set 
			{
				_connectionString=value;
				// Parsing closes any open bridge first, so after a set the connection is Closed
				// and must be opened again.
				ParseConnectionString();
			}
		}

		/// <summary>
		/// CreateCommand returns a Command object
		/// </summary>
		/// <returns></returns>
		IDbCommand IDbConnection.CreateCommand()
		{
			tsDbCommand retObj = new tsDbCommand();
			retObj.Initialize(this);
			return retObj;
		}

		/// <summary>
		/// Open the connection.  Specific string for the Pervasive Project
		/// </summary>
		public void Open ()
		{
			_dataBridge = new DataBridge();
			// Each Open creates a new bridge. For example, rls on plus a compatibility check gives
			// RlsActive | DoCompatibilityCheck.
			OpenOptions openOptions=0;
			if ( _rlsOn ) { openOptions|=OpenOptions.RlsActive; }
			if ( _do_compatibility_check ) { openOptions|=OpenOptions.DoCompatibilityCheck; }
			if ( _write_capability ) { openOptions|=OpenOptions.WriteCapability; }
			_dataBridge.OpenConnection(_dbName, _provider, _userid, _password, openOptions);
			// State becomes Open only if OpenConnection returned without throwing.
			_connectionState=ConnectionState.Open;
		}

		/// <summary>
		/// Close the connection
		/// </summary>
		public void Close()
		{
			// The bridge reference is kept after closing, so DataBridge still returns it while
			// State is Closed.
			if( _dataBridge!=null )
			{
				_dataBridge.CloseConnection();
			}
			_connectionState=ConnectionState.Closed;
		}

		/// <summary>
		/// Database property -- gives the name of the database attached to.
		/// </summary>
		public string Database
		{
			get 
			{return _dbName;}
		}

		/// <summary>
		/// ConnectionTimeout
		/// </summary>
		public int ConnectionTimeout
		{
			get 
			{return 0;}
		}

		/// <summary>
		/// Dispose!
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			Close();		
			base.Dispose (disposing);
		}
	}
}
