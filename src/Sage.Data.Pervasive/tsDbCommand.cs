using System;
using System.ComponentModel;
using System.Collections;
using System.Data;
using System.Reflection;
using System.IO;

namespace Sage.Data.Pervasive
{
	/// <summary>
	/// tsDbCommand class.  Implements iDbCommand interface and holds the Stored Procedure object and is responsible
	/// for the actual execution of the query / stored procedure.
	/// </summary>
	[ToolboxItem(false),
	DesignTimeVisible(false)]
	public class tsDbCommand : Component, IDbCommand
	{
		// properties
		private tsDbConnection _connection=null;
		/// <summary>
		/// With the Text default, Prepare wraps CommandText in a generated CREATE PROCEDURE unless
		/// the type is changed.
		/// </summary>
		private CommandType _commandType=CommandType.Text;
		private string _commandText=null;
		private StoredProcedure _storedProcedure=null;
		private tsDataParameterCollection _dataParameterCollection=new tsDataParameterCollection();
		private object _storedProcedureContainer=null;
		private string _storedProcedureName=null;
		private UpdateRowSource _updateMethod=UpdateRowSource.Both;
		/// <summary>
		/// This holds the last compiled CREATE PROCEDURE text. It is stored only for queries
		/// without "@", so parameterised queries are recompiled on every Prepare.
		/// </summary>
		private string _cachedStatement="";
		private System.ComponentModel.Container components=null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="container"></param>
		public tsDbCommand(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public tsDbCommand()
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
		/// Initialize the command
		/// </summary>
		/// <param name="connection"></param>
		public void Initialize( tsDbConnection connection )
		{
			_connection=connection;
		}

		/// <summary>
		/// Execute the command
		/// </summary>
		/// <param name="recordsAffected"></param>
		/// <returns></returns>
		public object Execute( out int recordsAffected )
		{
			object retVal=null;
			recordsAffected=0;

			// Prepare runs on every execution. For Text and TableDirect it compiles unless the
			// text matches _cachedStatement.
			Prepare();

			// This instance is the fallback container for bare names, where ParseCommandText
			// leaves the container null, and for methods the container does not have.
			object systemStoredProcedures=base.GetType().Assembly.CreateInstance("Sage.Data.Pervasive.SystemStoredProcedures");
			if( _storedProcedureContainer==null && _storedProcedureName!=null && systemStoredProcedures!=null )
			{
				_storedProcedureContainer=systemStoredProcedures;
			}

			// execute
			recordsAffected=0;
			if( _storedProcedureContainer!=null && _storedProcedureName!=null )
			{
				// Now get the containing class and call the method.
				// Build the parameter array with value first, then final
				// int param.
				ArrayList paramList = new ArrayList();

				MethodInfo methodInfo = _storedProcedureContainer.GetType().GetMethod(_storedProcedureName);
				if( methodInfo==null)
				{
					methodInfo=systemStoredProcedures.GetType().GetMethod(_storedProcedureName);
				}

				// now loop thru the parameters and create parameter list
				if( methodInfo!=null )
				{
					ParameterInfo[] parameters = methodInfo.GetParameters();
					ParameterInfo last=null;
					string parameterName;
					tsDbDataParameter parameter;

					// A value parameter "__paramName" is filled from Parameters["@Name"]. The walk
					// stops at the IDataBridge or tsDbConnection parameter.
					foreach(ParameterInfo param in parameters)
					{
						last=param;
						if( param.ParameterType == typeof(Sage.Data.Pervasive.IDataBridge) || 
							param.ParameterType == typeof(Sage.Data.Pervasive.tsDbConnection) )
						{
							break;
						}

						// we need to find the variable name in the collection
						parameterName = "@"+param.Name.Remove(0,"__param".Length);
						parameter=this.Parameters[parameterName];
						paramList.Add(parameter.GetConvertedValue());
					}

					// the last bit of olio we need
					int recordsAffectedInt = 0;
					
					// last is the parameter the loop stopped on. If the method has no connection
					// parameter, only the count placeholder is appended.
					if(last.ParameterType == typeof(Sage.Data.Pervasive.IDataBridge))
					{
						paramList.Add(_connection.DataBridge);
					}
					else if(last.ParameterType == typeof(Sage.Data.Pervasive.tsDbConnection))
					{
						paramList.Add(_connection);
					}

					// This is the placeholder for the out int. Invoke writes out values back into
					// args, which is why the count is read from args after the call.
					paramList.Add(recordsAffectedInt);

					try 
					{
						object[] args = paramList.ToArray();
						retVal=methodInfo.Invoke(_storedProcedureContainer,args );
						// The final parameter's value must unbox to int.
						recordsAffectedInt = (int)args[args.Length-1];
					}
					catch ( System.ArgumentException ae )
					{
						string message = ae.Message;
						if ( ae.InnerException != null )
						{
							message = ae.InnerException.Message;
						}

						throw new Exception(String.Format("Error Executing Command: {0}. {1}, offending Parameter: {2}",
							this.CommandText, message, ae.ParamName));
					}
					catch ( System.Reflection.TargetInvocationException te )
					{
						// check for inner exception
						if ( te.InnerException != null )
						{
							// The procedure's own exception is rethrown instead of the reflection
							// wrapper.
							throw ( te.InnerException );
						}

						throw (new Exception(String.Format("Error Executing Command: {0}. {1}",this.CommandText, te.Message), te ));
					}
					catch( System.SystemException se )
					{
						// purpose of this catch is to just let system exceptions through.
						throw (se);
					}
					catch (Exception e)
					{
						// Only exceptions that are not SystemExceptions reach here.
						// ArgumentException is caught earlier, and other system exceptions pass
						// through unchanged.
						throw new Exception(String.Format("Error Executing Command: {0}. {1}",this.CommandText, e.Message), e);
					}
					// The count is set only when the invocation succeeds.
					recordsAffected=recordsAffectedInt;
				}

			}

			return retVal;
		}

		/// <summary>
		/// Collection of parameters.
		/// </summary>
		[
		EditorAttribute(typeof(System.ComponentModel.Design.CollectionEditor), typeof(System.Drawing.Design.UITypeEditor)),
		Localizable(true),
		RefreshProperties(RefreshProperties.All),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public tsDataParameterCollection Parameters
		{
			get 
			{return _dataParameterCollection;}
		}

		/// <summary>
		/// Property: Connection
		/// </summary>
		public tsDbConnection Connection
		{
			get 
			{return _connection;}
			set 
			{_connection=value;}
		}

		/// <summary>
		/// Create new Parameter
		/// </summary>
		/// <returns></returns>
		public tsDbDataParameter CreateParameter()
		{
			return new tsDbDataParameter();
		}

		/// <summary>
		/// Property: Transaction
		/// </summary>
		public tsDbTransaction Transaction
		{
			get 
			{return null;}

			set 
			{}
		}

		/// <summary>
		/// Cancel Execution
		/// </summary>
		public void Cancel ()
		{
			throw new tsDbCommandException("function currently not supported.");
		}

		/// <summary>
		/// Prepare
		/// </summary>
		public void Prepare ()
		{
			// create the dynamic stored procedure as needed from config, if cached, don't have to recreate
			if( _connection==null )
			{
				// bad connection
				throw new tsDbCommandException("invalid connection.");
			}

			// build the first part of the stored procedure
			string query = SetupCreate();


			switch( _commandType )
			{
				case CommandType.TableDirect:
					// Here CommandText is a table name, e.g. "Items" gives "CREATE PROCEDURE sp ()
					// AS select * from Items".
					query=query+"select * from "+_commandText;
					GenerateStoredProcedure( query );
					break;
				case CommandType.Text:
					query=query+_commandText;
					GenerateStoredProcedure( query );
					break;
				// No code is generated for this type, except in the stream form. ParseCommandText
				// only chooses the container and the method name.
				case CommandType.StoredProcedure:
					ParseCommandText();
					break;
			}
		}

		/// <summary>
		/// CommandType- which type of command are we?
		/// </summary>
		public CommandType CommandType
		{
			get
			{ 
				return _commandType;
			}
			set
			{ 
				_commandType=value;
			}
		}

		/// <summary>
		/// Execute a reader against this command.
		/// </summary>
		/// <param name="behavior"></param>
		/// <returns></returns>
		public IDataReader ExecuteReader(CommandBehavior behavior)
		{
			// not supporting currently
			return ExecuteReader();
		}

		/// <summary>
		/// Execute a reader against this command.
		/// </summary>
		/// <returns></returns>
		public IDataReader ExecuteReader()
		{
			if( _connection==null )
			{
				// bad connection
				throw new tsDbCommandException("invalid connection.");
			}

			tsDataReader retVal = new tsDataReader();
			int recordsAffected = 0;
			object result = Execute(out recordsAffected);
			// A result that is not a DataSet still yields a reader, filled with null and the
			// count.
			if( result is DataSet )
			{
				retVal.Fill((DataSet)result, recordsAffected, _connection);
			}
			else
			{
				retVal.Fill(null, recordsAffected, _connection);
			}
			
			return retVal;
		}

		/// <summary>
		/// Execute a sclaar response
		/// </summary>
		/// <returns></returns>
		public object ExecuteScalar()
		{
			if( _connection==null )
			{
				// bad connection
				throw new tsDbCommandException("invalid connection.");
			}

			DataSet result;
			int recordsAffected=0;
			// A result that is neither null nor a DataSet makes this cast throw. A null result
			// returns null.
			result = (DataSet)Execute(out recordsAffected);
			if( result!=null && result.Tables.Count>0 && result.Tables[0].Rows.Count>0 )
			{
				return result.Tables[0].Rows[0][0];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Execute a non-query
		/// </summary>
		/// <returns></returns>
		public int ExecuteNonQuery()
		{
			if( _connection==null )
			{
				// bad connection
				throw new tsDbCommandException("invalid connection.");
			}

			int recordsAffected=0;
			Execute(out recordsAffected);
			return recordsAffected;
		}

		/// <summary>
		/// Command Timeout Property
		/// </summary>
		public int CommandTimeout
		{
			get
			{ 
				return 0;
			}
			set
			{ 
				// no-op
			}
		}

		/// <summary>
		/// Create a parameter
		/// </summary>
		/// <returns></returns>
		IDbDataParameter System.Data.IDbCommand.CreateParameter()
		{
			return new tsDbDataParameter();
		}

		/// <summary>
		/// Connection property.
		/// </summary>
		IDbConnection System.Data.IDbCommand.Connection
		{
			get
			{ 
				return _connection;
			}
			set
			{ 

				if( value is tsDbConnection )
				{
					_connection=value as tsDbConnection;
					return;
				}

				throw new tsDbCommandException("Connection is not a valid type.  This command object cannot use this type of connection.");
			}
		}

		/// <summary>
		/// Update Row Source
		/// </summary>
		public System.Data.UpdateRowSource UpdatedRowSource
		{
			get 
			{
				return _updateMethod;
			}
			set 
			{
				_updateMethod=value;
			}
		}

		/// <summary>
		/// Command Text
		/// </summary>
		public string CommandText
		{
			get 
			{
				return _commandText;
			}
			set 
			{
				_commandText=value;
			}
		}

		IDataParameterCollection IDbCommand.Parameters
		{
			get { return _dataParameterCollection;}
		}

		IDbTransaction IDbCommand.Transaction
		{
			get
			{ 
				return null;
			}
			set
			{ 
			}
		}

		private void GenerateStoredProcedure( string query )
		{
			// A text matching the last parameterless compile reuses the container and method
			// already set.
			if( query==_cachedStatement )
			{
				return;
			}
			xSQLController xsql = new xSQLController();
			// The parser is given the connection's DataBridge.
			xsql.Initialize( _connection.DataBridge );

			ArrayList SPs = xsql.Parse( query );
			// Validity is checked after parsing and again after GenerateCode, before anything is
			// compiled.
			foreach( StoredProcedure sp in SPs )
			{
				if( !sp.Valid )
				{
					// has error
					throw new tsDbCommandException(sp.Errors);
				}
			}
			Random rand = new Random( DateTime.Now.Millisecond );

			// we should have a good Stored Procedure, code it.
			xsql.GenerateCode( SPs );
			foreach( StoredProcedure sp in SPs )
			{
				if( !sp.Valid )
				{
					// has error
					throw new tsDbCommandException(sp.Errors);
				}
			}
			// The class name is "sp" followed by 0 to 99999999, e.g. "sp4821337", and is created
			// as "tmp.sp4821337".
			string codeClassName="sp"+(rand.Next(100000000));

			Assembly assembly=xsql.Compile(SPs,"tmp",codeClassName,"","","");

			// attach it to this
			_storedProcedure=(StoredProcedure)SPs[0];
			_storedProcedure.spAssembly=assembly;
			_storedProcedure.spClass=assembly.CreateInstance("tmp."+codeClassName);
			_storedProcedureContainer=_storedProcedure.spClass;
			_storedProcedureName="sp";
			if(query.IndexOf("@")==-1 )
			{
				// no parameters
				_cachedStatement=query;
			}
		}

		/// <summary>
		/// Parse the command text!
		/// </summary>
		private void ParseCommandText()
		{
			// The accepted forms are "dll;stream;resource;method", "dll;class;method", "x;method"
			// and "method".
			string[] values = _commandText.Split(';');
			// test various cases do a stream by stream reader thingo
			if( values.Length==4 && values[1]=="stream" )
			{
				Assembly assembly=Assembly.LoadFrom(values[0]);
				StreamReader sr = new StreamReader(assembly.GetManifestResourceStream(values[2]));
				string query = sr.ReadToEnd();
				GenerateStoredProcedure(query);
				_storedProcedureName=values[3];
			}

			if( values.Length==3 )
			{
				// Stored Procedure for a file
				Assembly assembly=Assembly.LoadFrom(values[0]);
				_storedProcedureContainer=assembly.CreateInstance(values[1]);
				_storedProcedureName=values[2];
				return;
			}

			// attempt to find the internal stored procedure.
			if( values.Length==2 )
			{
				// A null container makes Execute use SystemStoredProcedures.
				_storedProcedureContainer=null;
				_storedProcedureName=values[1];
				return;
			}

			if( values.Length==1 )
			{
				_storedProcedureContainer=null;
				_storedProcedureName=values[0];
				return;
			}
		}

		/// <summary>
		/// Setup Parameters
		/// </summary>
		/// <returns></returns>
		private string SetupCreate()
		{
			bool hasParameters=false;
			// For example, parameters @Id and @Name give "CREATE PROCEDURE sp (@Id <type>, @Name
			// <type>) AS ".
			string retString = "CREATE PROCEDURE sp (";
			foreach( tsDbDataParameter parameter in this.Parameters)
			{
				retString=retString+parameter.ParameterName+" "+parameter.CoreType+", ";
				hasParameters=true;
			}

			if( hasParameters )
			{
			// remove last ,
				retString=retString.Substring(0, retString.Length-2);
			}

			retString=retString+") AS ";
			return retString;
		}
	}
}
