using System;
using System.ComponentModel;
using System.Data;

namespace Sage.Data.Pervasive
{
	/// <summary>
	/// tsDbDataParameter class.
	/// </summary>
	[ToolboxItem(false),
	DesignTimeVisible(false)]
	public class tsDbDataParameter : Component, IDbDataParameter, ICloneable
	{
		/// <summary>
		/// Properties
		/// </summary>
		byte _precision=0;
		byte _scale=0;
		int _size=0;
		System.Type _coreType=null;
		object _value=null;
		string _paramname=null;
		string _sourcecolumn=null;
		ParameterDirection _direction=ParameterDirection.Input;
		DataRowVersion _version=DataRowVersion.Current;
		System.ComponentModel.Container components=null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="container"></param>
		public tsDbDataParameter(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}

		/// <summary>
		/// Constuctor
		/// </summary>
		/// <param name="parameterName"></param>
		/// <param name="type"></param>
		/// <param name="size"></param>
		/// <param name="sourceColumn"></param>
		/// <param name="direction"></param>
		/// <param name="version"></param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public tsDbDataParameter(string parameterName, Type type, 
			int size, string sourceColumn, ParameterDirection direction, 
			DataRowVersion version)
		{
			ParameterName=parameterName;
			_coreType=type;
			Size=size;
			SourceColumn=sourceColumn;
			Direction=direction;
			SourceVersion=version;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="container"></param>
		/// <param name="parameterName"></param>
		/// <param name="type"></param>
		/// <param name="size"></param>
		/// <param name="sourceColumn"></param>
		/// <param name="direction"></param>
		/// <param name="version"></param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public tsDbDataParameter(IContainer container, string parameterName, 
			Type type, int size, string sourceColumn, 
			ParameterDirection direction, DataRowVersion version)
		{
			// A null container is accepted here, unlike in the container-only constructor.
			if( container!=null )
			{
				container.Add(this);
			}
			ParameterName=parameterName;
			_coreType=type;
			Size=size;
			SourceColumn=sourceColumn;
			Direction=direction;
			SourceVersion=version;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="parameterName"></param>
		/// <param name="type"></param>
		/// <param name="size"></param>
		/// <param name="direction"></param>
		/// <param name="precision"></param>
		/// <param name="scale"></param>
		/// <param name="srcColumn"></param>
		/// <param name="srcVersion"></param>
		/// <param name="value"></param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public tsDbDataParameter(string parameterName, Type type, int size, 
			ParameterDirection direction, byte precision, byte scale,
			string srcColumn, DataRowVersion srcVersion, object value)
		{
			ParameterName=parameterName;
			_coreType=type;
			Size=size;
			Direction=direction;
			Precision=precision;
			Scale=scale;
			SourceColumn=srcColumn;
			SourceVersion=srcVersion;
			Value=value;
		}

		/// <summary>
		/// Constructor-
		/// </summary>
		/// <param name="parameterName"></param>
		/// <param name="value"></param>
		public tsDbDataParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public tsDbDataParameter(  )
		{
			InitializeComponent();
		}

		/// <summary>
		/// CoreType property.
		/// </summary>
		public System.Type CoreType
		{
			get
			{ 
				// The type is inferred from the first non-null value seen here and then kept. A
				// later Value of another type does not change it.
				if( _coreType==null && _value!=null )
				{
					_coreType=_value.GetType();
				}
				return _coreType;
			}
			set
			{ 
				_coreType=value;
			}
		}

		/// <summary>
		/// GetConvertedValue
		/// </summary>
		/// <returns></returns>
		public object GetConvertedValue()
		{
			// DBNull becomes null. Any other value is converted to CoreType, which throws when it
			// cannot convert, e.g. "abc" to System.Int32.
			if (_value == DBNull.Value)
				return null;
			else if (CoreType != null)
				return Convert.ChangeType(_value, CoreType);
			return _value;
		}

		/// <summary>
		/// Initialize Components
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Precision property
		/// </summary>
		public byte Precision 
		{
			get {return _precision;}
			set {_precision=value;}
		}

		/// <summary>
		/// Scale Property
		/// </summary>
		public byte Scale 
		{
			get {return _scale;}
			set{_scale=value;}
		}

		/// <summary>
		/// Size Property
		/// </summary>
		public int Size
		{
			get{return _size;}
			set {_size=value;}
		}
		/// <summary>
		/// Direction Property
		/// </summary>
		public ParameterDirection Direction 
		{
			get{return _direction;}
			set{_direction=value;}
		}

		/// <summary>
		/// DbType Property
		/// </summary>
		public DbType DbType
		{
			get 
			{
				if( CoreType!=null )
				{
					// The type name is looked up in DbType, e.g. "System.Int32" gives
					// DbType.Int32.
					return ToDbType(CoreType.ToString());
				}
				return DbType.Object;
			}

			set 
			{
				// Setting DbType fixes CoreType, e.g. DbType.String gives System.String.
				CoreType=ToType(value);
			}
		}

		/// <summary>
		/// Value Property.
		/// </summary>
		public object Value
		{
			get {return _value;}
			set { _value=value;}
		}

		/// <summary>
		/// IsNullable Property.
		/// </summary>
		public bool IsNullable
		{
			// Always reports not nullable, whatever the value; Value still accepts DBNull.
			get{return false;}
		}

		/// <summary>
		/// SourceVersion property.
		/// </summary>
		public DataRowVersion SourceVersion
		{
			get{return _version;}
			set{_version=value;}
		}

		/// <summary>
		/// ParameterName
		/// </summary>
		public string ParameterName
		{
			get{return _paramname;}
			set{_paramname=value;}
		}

		/// <summary>
		/// SourceColumn
		/// </summary>
		public string SourceColumn
		{
			get{return _sourcecolumn;}
			set{_sourcecolumn=value;}
		}

		/// <summary>
		/// Clone this object.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// The clone comes from the parameterless constructor, so it belongs to no container.
			tsDbDataParameter parameter = new tsDbDataParameter();
			parameter.ParameterName=ParameterName;
			// Copies the field rather than the inferred property. The clone infers the type from
			// the same Value when CoreType is first read.
			parameter.CoreType=_coreType;
			parameter.Direction=Direction;
			parameter.Precision=Precision;
			parameter.Scale=Scale;
			parameter.Size=Size;
			parameter.SourceColumn=SourceColumn;
			parameter.SourceVersion=SourceVersion;
			parameter.Value=Value;
			return parameter;
		}

		/// <summary>
		/// Convert a type (such as typeof(int)) to a database specific dbType.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		static public DbType ToDbType(string type)
		{
			// The prefix is stripped only when it starts the name, e.g. "System.Decimal" becomes
			// "Decimal".
			if( type.IndexOf("System.")==0 )
			{
				type=type.Substring("System.".Length, type.Length-"System.".Length);
			}
			Type enumType = typeof(DbType);
			try
			{
				// see if the enumeration contains a value with the same name as the type.
				if( type.CompareTo("Char")==0 )
				{
					// DbType has no Char member, so Char maps to Byte.
					type="Byte";
				}
				// GetField returns null for a name DbType lacks. The resulting exception is
				// rethrown as tsDbDataParameterException.
				return (DbType)enumType.GetField(type).GetValue(enumType);
			}
			catch(Exception e)
			{
				throw new tsDbDataParameterException(String.Format("Unsupported type: {0}.  Error: {1}", type, e.Message));
			}
		}

		/// <summary>
		/// Convert a database specific dbType to a type.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		private Type ToType( DbType type )
		{
			try
			{
				// Type.GetType returns null rather than throwing when no System type has this
				// name, e.g. AnsiString.
				return Type.GetType("System."+type.ToString());
			}
			catch( Exception e )
			{
				throw new tsDbDataParameterException(String.Format("Unsupported database Type: {0}.  Error: {1}", type.ToString(), e.Message));
			}
		}
	}
}
