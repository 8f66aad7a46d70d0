/*
 * Turns SQL text holding CREATE PROCEDURE statements into compiled C# methods through calls made
 * in order: Parse builds one StoredProcedure per statement, GenerateCode (after Initialize has
 * supplied a bridge) writes the method of each valid one, and Compile builds one class from those
 * methods. Parse is a recursive-descent parser with one token of lookahead, kept in the
 * _text/_token fields. Each syntax error is a FormatException caught per procedure, so the
 * procedures after it still parse. Code generation resolves names against the bridge into _tables
 * and _fields, which Column and Condition read while one method is written. The generated code
 * calls back into ConvertValue and Compare when it runs.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;

namespace Sage.Data.Pervasive
{
	/// <summary>
	/// xSQLController: parses SQL text into StoredProcedures, writes a C# method for each, checked
	/// against the data bridge, and compiles them into a class.
	/// </summary>
	public class xSQLController
	{
		/// <summary>
		/// These are all the comparisons a WHERE accepts. Advance reads "&lt;=", "&gt;=" and
		/// "&lt;&gt;" as single tokens, so each of them arrives whole.
		/// </summary>
		static readonly string[] Operators = { "=", "<>", "<", ">", "<=", ">=" };

		/// <summary>
		/// Set by Initialize and read by WriteMethod for table names and fields, so Initialize must
		/// come before GenerateCode.
		/// </summary>
		IDataBridge _dataBridge=null;

		// parser state: the text and the current token
		string _text;
		/// <summary>
		/// The current token is "" at the end of the text, so the parse loops test it against "" to
		/// stop.
		/// </summary>
		string _token;
		/// <summary>
		/// The character index of _token in _text, reported by Error.
		/// </summary>
		int _tokenStart;
		/// <summary>
		/// The index just past _token, where the next Advance resumes scanning.
		/// </summary>
		int _tokenEnd;

		// code generation state: the tables of the procedure being written and their fields
		string[] _tables;
		/// <summary>
		/// Runs parallel to _tables: _fields[i] holds the fields of _tables[i]. Both are rebuilt by
		/// each WriteMethod call, so Column and Condition only see the tables of the procedure
		/// being written.
		/// </summary>
		ITSFieldInfo[][] _fields;

		/// <summary>
		/// Hand over the bridge that GenerateCode checks tables and columns against.
		/// </summary>
		public void Initialize( IDataBridge dataBridge )
		{
			_dataBridge=dataBridge;
		}

		#region Parse

		/// <summary>
		/// Parse the text into one StoredProcedure per CREATE PROCEDURE.  Bad SQL never throws: that
		/// procedure is not Valid and its Errors say what and where.
		/// </summary>
		public ArrayList Parse( string text )
		{
			ArrayList sps=new ArrayList();
			// A null text parses as empty, which still yields one invalid procedure because the do
			// loop runs once: "expected CREATE at position 0 near ''."
			_text=(text==null) ? "" : text;
			_tokenEnd=0;
			// Loads the first token so that _token holds the lookahead before ParseProcedure
			// starts.
			Advance();
			do
			{
				StoredProcedure sp=new StoredProcedure();
				sps.Add(sp);
				try
				{
					ParseProcedure(sp);
					// A procedure may end with ";", with the end of the text, or with the CREATE
					// of the next one. Anything else left over makes this procedure invalid.
					if( !Take(";") && _token!="" && !Is("CREATE") )
					{
						throw Error("expected the end of the procedure");
					}
				}
				catch( FormatException e )
				{
					// Recovers by skipping to the next CREATE or to the end, so the following
					// procedures still parse. The failed procedure keeps whatever was filled in
					// before the error.
					sp.Valid=false;
					sp.Errors=e.Message;
					while( _token!="" && !Is("CREATE") )
					{
						Advance();
					}
				}
			} while( _token!="" );
			return sps;
		}

		private void ParseProcedure( StoredProcedure sp )
		{
			Expect("CREATE");
			Expect("PROCEDURE");
			sp.Name=Identifier("a procedure name");
			// Keeps only the part after the last dot, because '.' is a word character and a
			// qualified name arrives as one token: "dbo.orders" becomes "orders".
			sp.Name=sp.Name.Substring(sp.Name.LastIndexOf('.')+1);
			Expect("(");
			// "()" is accepted: an empty parameter list skips the loop.
			if( _token!=")" )
			{
				do
				{
					// A parameter is "@" followed by at least one word character, so "@" alone is
					// rejected.
					if( _token.Length<2 || _token[0]!='@' )
					{
						throw Error("expected a parameter");
					}
					string name=_token;
					Advance();
					// The type must be a name Type.GetType resolves, such as "System.Int32". A C#
					// alias such as "int" gives null and so this error. The full name is stored
					// because the generated signature writes it out.
					Type type=IsIdentifier(_token) ? Type.GetType(_token) : null;
					if( type==null )
					{
						throw Error("expected a type");
					}
					sp.ParameterNames.Add(name);
					sp.ParameterTypes.Add(type.FullName);
					Advance();
				} while( Take(",") );
			}
			Expect(")");
			Expect("AS");

			if( Take("SELECT") )
			{
				sp.Statement="SELECT";
				// A star is stored alone. A star mixed with columns fails, since the column loop
				// takes only identifiers.
				if( Take("*") )
				{
					sp.SelectFields.Add("*");
				}
				else
				{
					do { sp.SelectFields.Add(Identifier("a column")); } while( Take(",") );
				}
				Expect("FROM");
				do { sp.TableNames.Add(Identifier("a table")); } while( Take(",") );
				ParseWhere(sp);
			}
			else if( Take("INSERT") )
			{
				sp.Statement="INSERT";
				Expect("INTO");
				sp.TableNames.Add(Identifier("a table"));
				Expect("(");
				do { sp.Columns.Add(Identifier("a column")); } while( Take(",") );
				Expect(")");
				Expect("VALUES");
				Expect("(");
				// INSERT values cannot name columns (allowColumn is false); only text, numbers and
				// declared parameters are allowed.
				do { sp.Values.Add(Value(sp, false)); } while( Take(",") );
				// For example, INSERT INTO T (A, B) VALUES (1) stops here, with one value for two
				// columns.
				if( sp.Values.Count!=sp.Columns.Count )
				{
					throw Error("expected as many values as columns");
				}
				Expect(")");
			}
			else if( Take("UPDATE") )
			{
				sp.Statement="UPDATE";
				sp.TableNames.Add(Identifier("a table"));
				Expect("SET");
				do
				{
					sp.Columns.Add(Identifier("a column"));
					Expect("=");
					// UPDATE values may name columns, which are read from the row being updated.
					sp.Values.Add(Value(sp, true));
				} while( Take(",") );
				ParseWhere(sp);
			}
			else if( Take("DELETE") )
			{
				sp.Statement="DELETE";
				Expect("FROM");
				sp.TableNames.Add(Identifier("a table"));
				ParseWhere(sp);
			}
			else
			{
				throw Error("expected SELECT, INSERT, UPDATE or DELETE");
			}
		}

		private void ParseWhere( StoredProcedure sp )
		{
			if( Take("WHERE") )
			{
				ParseCondition(sp);
			}
		}

		/// <summary>
		/// comparisons, or conditions in parentheses, joined by AND / OR.
		/// </summary>
		private void ParseCondition( StoredProcedure sp )
		{
			// Appends to sp.Where in reading order, nesting only through "(" and ")" entries: "A =
			// 1 AND (B < 2 OR C > 3)" becomes {A,=,1}, AND, (, {B,<,2}, OR, {C,>,3}, ).
			do
			{
				if( Take("(") )
				{
					sp.Where.Add("(");
					ParseCondition(sp);
					Expect(")");
					sp.Where.Add(")");
				}
				else
				{
					string left=Value(sp, true);
					// The operator is checked before Advance, so the error position points at it.
					string op=_token;
					if( Array.IndexOf(Operators, op)<0 )
					{
						throw Error("expected a comparison");
					}
					Advance();
					sp.Where.Add(new string[] { left, op, Value(sp, true) });
				}
				if( Is("AND") || Is("OR") )
				{
					// Stored in upper case because Is matches case-insensitively, while Condition
					// tests for exactly "AND" and "OR".
					sp.Where.Add(_token.ToUpper());
					Advance();
					continue;
				}
				// Any other token ends this level. A caller inside parentheses then expects ")".
				return;
			} while( true );
		}

		/// <summary>
		/// A value: 'text', a number, a declared @parameter or (where allowed) a column.
		/// </summary>
		private string Value( StoredProcedure sp, bool allowColumn )
		{
			string value=_token;
			decimal number;
			// A leading "-" is a token of its own, so it is joined to the token after it: "- 5"
			// becomes "-5".
			if( Take("-") )
			{
				value="-"+_token;
			}
			// A text value is judged here only by its opening quote. A parameter must match a
			// declared name as spelled, because StringCollection.Contains compares
			// case-sensitively.
			bool valid=value.StartsWith("'")
				|| sp.ParameterNames.Contains(value)
				|| decimal.TryParse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number)
				|| (allowColumn && IsIdentifier(value));
			// Advance ends a text at a lone closing quote, so a closed text splits on quotes into
			// an odd number of parts: 'ab' gives 3 and 'it''s' gives 5, while 'ab with no closing
			// quote gives 2.
			if( value.StartsWith("'") && value.Split('\'').Length%2==0 )
			{
				throw Error("unterminated text");
			}
			if( !valid )
			{
				// An @-token that reaches here was not declared.
				throw Error(value.StartsWith("@") ? "unknown parameter" : "expected a value");
			}
			// The token is consumed only after it is checked, so errors report its position.
			Advance();
			return value;
		}

		private string Identifier( string what )
		{
			if( !IsIdentifier(_token) )
			{
				throw Error("expected "+what);
			}
			string identifier=_token;
			Advance();
			return identifier;
		}

		private static bool IsIdentifier( string token )
		{
			// Only the first character is tested, so table.column passes. Numbers, @parameters,
			// 'text' and symbols do not.
			return token.Length>0 && (char.IsLetter(token[0]) || token[0]=='_');
		}

		private bool Is( string keyword )
		{
			return string.Compare(_token, keyword, true, CultureInfo.InvariantCulture)==0;
		}

		private bool Take( string keyword )
		{
			if( Is(keyword) )
			{
				Advance();
				return true;
			}
			return false;
		}

		private void Expect( string keyword )
		{
			if( !Take(keyword) )
			{
				throw Error("expected "+keyword);
			}
		}

		private FormatException Error( string what )
		{
			// The position is the zero-based character index of the token. At the end of the text
			// the token shows as ''.
			return new FormatException(String.Format("{0} at position {1} near '{2}'.", what, _tokenStart, _token));
		}

		/// <summary>
		/// Read the next token: a word (names, numbers, @parameters, table.column), a 'text', an
		/// operator or a single character; "" at the end of the text.
		/// </summary>
		private void Advance()
		{
			int i=_tokenEnd;
			// Skips whitespace, so the token's start excludes it.
			while( i<_text.Length && char.IsWhiteSpace(_text[i]) )
			{
				i++;
			}
			_tokenStart=i;
			if( i<_text.Length )
			{
				char c=_text[i++];
				// A word runs over letters, digits, "_" and ".", so a name, a number such as 12.5,
				// table.column or an @parameter each form one token.
				if( c=='@' || IsWordChar(c) )
				{
					while( i<_text.Length && IsWordChar(_text[i]) )
					{
						i++;
					}
				}
				else if( c=='\'' )
				{
					// Scans to the first quote that is not followed by another quote, skipping
					// each doubled '' as an escaped quote. In 'it''s' the scan stops at the last
					// quote.
					while( i<_text.Length && !(_text[i]=='\'' && (i+1==_text.Length || _text[i+1]!='\'')) )
					{
						i+=(_text[i]=='\'') ? 2 : 1;
					}
					// Includes the closing quote. Min keeps an unterminated text inside the
					// string, so that text ends at the end of the input and Value reports it.
					i=Math.Min(i+1, _text.Length);
				}
				else if( (c=='<' || c=='>') && i<_text.Length && (_text[i]=='=' || (c=='<' && _text[i]=='>')) )
				{
					// Takes the second character of "<=", ">=" or "<>". Any other character stays
					// a one-character token.
					i++;
				}
			}
			// At the end of the text, start equals length and the token is "".
			_token=_text.Substring(_tokenStart, i-_tokenStart);
			_tokenEnd=i;
		}

		private static bool IsWordChar( char c )
		{
			return char.IsLetterOrDigit(c) || c=='_' || c=='.';
		}

		#endregion

		#region GenerateCode

		/// <summary>
		/// Write one C# method per valid procedure, checking its tables and columns against the
		/// bridge: an unknown one makes the procedure invalid.
		/// </summary>
		public void GenerateCode( ArrayList sps )
		{
			foreach( StoredProcedure sp in sps )
			{
				// Procedures that failed to parse keep their parse error and get no Code.
				if( !sp.Valid )
				{
					continue;
				}
				try
				{
					sp.Code=WriteMethod(sp);
				}
				catch( FormatException e )
				{
					sp.Valid=false;
					// Unknown table or column errors gain the procedure's name, for example
					// "unknown column 'X' in procedure orders."
					sp.Errors=String.Format("{0} in procedure {1}.", e.Message, sp.Name);
				}
			}
		}

		private string WriteMethod( StoredProcedure sp )
		{
			string[] tableNames=_dataBridge.GetTableNames();
			_tables=new string[sp.TableNames.Count];
			_fields=new ITSFieldInfo[_tables.Length][];
			for( int i=0; i<_tables.Length; i++ )
			{
				// Matches case-insensitively but keeps the bridge's spelling, which the generated
				// GetTable and SaveTable calls then use.
				_tables[i]=Array.Find(tableNames, name => string.Compare(name, sp.TableNames[i], true)==0);
				if( _tables[i]==null )
				{
					throw new FormatException(String.Format("unknown table '{0}'", sp.TableNames[i]));
				}
				_fields[i]=_dataBridge.GetFields(_tables[i]);
			}

			StringBuilder code=new StringBuilder();
			// For (@ID System.Int32) the signature is "public static DataSet name(System.Int32
			// __paramID, IDataBridge dataBridge, out int recordsAffected)": the "@" is dropped
			// after the __param prefix.
			code.AppendFormat("public static DataSet {0}(", sp.Name);
			for( int i=0; i<sp.ParameterNames.Count; i++ )
			{
				code.AppendFormat("{0} __param{1}, ", sp.ParameterTypes[i], sp.ParameterNames[i].Substring(1));
			}
			// The out parameter is set first so that every path of the generated method has
			// assigned it.
			code.Append("IDataBridge dataBridge, out int recordsAffected)\n{\nrecordsAffected=0;\n");
			for( int i=0; i<_tables.Length; i++ )
			{
				// Table i is the local t{i}. The loops below name its rows r{i}, which are the
				// names Column emits.
				code.AppendFormat("DataTable t{0}=dataBridge.GetTable(\"{1}\");\n", i, _tables[i]);
			}

			// the statements for a row: the values it sets, or the one it returns
			StringBuilder row=new StringBuilder();
			// Each INSERT or UPDATE column becomes an assignment converted to the column's type,
			// such as r0["AMOUNT"]=xSQLController.ConvertValue(__paramAMOUNT,
			// typeof(System.Decimal)). SELECT and DELETE have no columns, so row starts empty for
			// them.
			for( int i=0; i<sp.Columns.Count; i++ )
			{
				string type, valueType, name;
				string column=Column(sp.Columns[i], out type, out name);
				row.AppendFormat("{0}=xSQLController.ConvertValue({1}, typeof({2}));\n", column, Operand(sp, sp.Values[i], out valueType), type);
			}

			switch( sp.Statement )
			{
				case "INSERT":
					// INSERT fills one new row r0, with no loop and no condition.
					code.AppendFormat("DataRow r0=t0.NewRow();\n{0}t0.Rows.Add(r0);\nrecordsAffected=1;\n", row);
					break;
				case "SELECT":
					code.AppendFormat("DataTable result=new DataTable(\"{0}\");\n", string.Join(",", _tables));
					// "*" is every column of the tables, each named table.column when there are several
					StringCollection columns=sp.SelectFields;
					if( columns[0]=="*" )
					{
						columns=new StringCollection();
						for( int i=0; i<_tables.Length; i++ )
						{
							foreach( ITSFieldInfo field in _fields[i] )
							{
								columns.Add((_tables.Length>1) ? _tables[i]+"."+field.Name : field.Name);
							}
						}
					}
					ArrayList values=new ArrayList();
					foreach( string selectField in columns )
					{
						string type, name;
						values.Add(Column(selectField, out type, out name));
						// With one table the result column keeps the name as written in the
						// SELECT. With several tables it takes Column's table.column name, such as
						// "CUS_DATA_CUSTOMERS.NAME", so same-named columns of two tables stay
						// distinct.
						code.AppendFormat("result.Columns.Add(\"{0}\", typeof({1}));\n", (_tables.Length>1) ? name : selectField, type);
					}
					// The row's values are added in the same order as the result columns above.
					row.AppendFormat("result.Rows.Add(new object[] {{ {0} }});\n", string.Join(", ", (string[])values.ToArray(typeof(string))));
					break;
				case "UPDATE":
					row.Append("recordsAffected++;\n");
					break;
				case "DELETE":
					// DELETE deletes r0, since the parser gives it one table.
					row.Append("r0.Delete();\nrecordsAffected++;\n");
					break;
			}

			if( sp.Statement!="INSERT" )
			{
				for( int i=0; i<_tables.Length; i++ )
				{
					// Writes one nested foreach per table, so with two tables every pair (r0, r1)
					// reaches the condition, which acts as the join. Each loop runs over the
					// DataRow[] that Select() returns.
					code.AppendFormat("foreach( DataRow r{0} in t{0}.Select() )\n", i);
				}
				// With no WHERE clause, Condition gives "true" and every row is used.
				code.AppendFormat("if( {0} )\n{{\n{1}}}\n", Condition(sp), row);
			}

			if( sp.Statement=="SELECT" )
			{
				// For SELECT, the count is the number of result rows.
				code.Append("recordsAffected=result.Rows.Count;\nDataSet dataSet=new DataSet();\ndataSet.Tables.Add(result);\nreturn dataSet;\n}\n");
			}
			else
			{
				// The other statements write the first table back through SaveTable and return no
				// DataSet. recordsAffected then holds the loop's count, or 1 for INSERT.
				code.AppendFormat("dataBridge.SaveTable(\"{0}\");\nreturn null;\n}}\n", _tables[0]);
			}
			return code.ToString();
		}

		/// <summary>
		/// The WHERE condition as a C# expression; a comparison converts the other side to the column's type.
		/// </summary>
		private string Condition( StoredProcedure sp )
		{
			if( sp.Where.Count==0 )
			{
				return "true";
			}
			StringBuilder condition=new StringBuilder();
			foreach( object item in sp.Where )
			{
				string[] comparison=item as string[];
				if( comparison==null )
				{
					string word=(string)item;
					// "(" and ")" are copied as they are; AND and OR become && and ||.
					condition.Append(word=="AND" ? " && " : (word=="OR" ? " || " : word));
					continue;
				}
				string leftType, rightType;
				string left=Operand(sp, comparison[0], out leftType);
				string right=Operand(sp, comparison[2], out rightType);
				// The conversion type is the column's: the right side's type when only the right
				// side is an identifier, otherwise the left side's. "@id = ID" and "ID = @id" both
				// use ID's type, while "5 = @n" uses System.Decimal.
				bool rightIsColumn=IsIdentifier(comparison[2]) && !IsIdentifier(comparison[0]);
				condition.AppendFormat("xSQLController.Compare({0}, \"{1}\", {2}, typeof({3}))", left, comparison[1], right, rightIsColumn ? rightType : leftType);
			}
			return condition.ToString();
		}

		/// <summary>
		/// The C# for a value, and its type.
		/// </summary>
		private string Operand( StoredProcedure sp, string value, out string type )
		{
			if( value.StartsWith("'") )
			{
				type="System.String";
				// Becomes a verbatim C# literal: the outer quotes are dropped, '' is undone and "
				// is doubled, so 'O''Brien "x"' gives @"O'Brien ""x""".
				return "@\""+value.Substring(1, value.Length-2).Replace("''", "'").Replace("\"", "\"\"")+"\"";
			}
			if( value.StartsWith("@") )
			{
				// The parser accepted only declared parameters, so IndexOf finds this one.
				type=sp.ParameterTypes[sp.ParameterNames.IndexOf(value)];
				return "__param"+value.Substring(1);
			}
			if( IsIdentifier(value) )
			{
				string name;
				return Column(value, out type, out name);
			}
			// Anything else passed Value as a number: "12.5" gives 12.5m and "-3" gives -3m.
			type="System.Decimal";
			return value+"m";
		}

		/// <summary>
		/// The C# for a column (column or table.column) of the procedure's tables, its type, and its name
		/// as table.column.
		/// </summary>
		private string Column( string reference, out string type, out string name )
		{
			// "CUS_DATA_CUSTOMERS.NAME" splits into table CUS_DATA_CUSTOMERS and column NAME. With
			// no dot, dot is -1, so the whole reference is the column.
			int dot=reference.LastIndexOf('.');
			string tableName=(dot<0) ? null : reference.Substring(0, dot);
			string columnName=reference.Substring(dot+1);
			for( int i=0; i<_tables.Length; i++ )
			{
				// A qualified column is searched only in its own table. An unqualified one is
				// searched in every table in order, and the first table that holds it wins.
				if( tableName!=null && string.Compare(tableName, _tables[i], true)!=0 )
				{
					continue;
				}
				foreach( ITSFieldInfo field in _fields[i] )
				{
					if( string.Compare(field.Name, columnName, true)==0 )
					{
						type=field.DataType.FullName;
						name=_tables[i]+"."+field.Name;
						// Emits the bridge's spelling: "name" found in table 0 gives r0["NAME"].
						return String.Format("r{0}[\"{1}\"]", i, field.Name);
					}
				}
			}
			throw new FormatException(String.Format("unknown column '{0}'", reference));
		}

		#endregion

		#region Compile

		/// <summary>
		/// Compile the procedures' methods into one public class nameSpace.className.  outputAssembly,
		/// compilerOptions and tempDirectory are compiler settings, "" meaning the default (in memory).
		/// </summary>
		public Assembly Compile( ArrayList sps, string nameSpace, string className, string outputAssembly, string compilerOptions, string tempDirectory )
		{
			// The generated code needs these namespaces for DataSet, DataTable and IDataBridge.
			StringBuilder source=new StringBuilder("using System;\nusing System.Data;\nusing Sage.Data.Pervasive;\n");
			source.AppendFormat("namespace {0}\n{{\npublic class {1}\n{{\n", nameSpace, className);
			foreach( StoredProcedure sp in sps )
			{
				if( sp.Valid )
				{
					source.Append(sp.Code);
				}
			}
			source.Append("}\n}\n");

			// The assemblies of xSQLController and IDataBridge are referenced because the
			// generated methods call ConvertValue and Compare and take an IDataBridge.
			CompilerParameters parameters=new CompilerParameters(new string[] {
				"System.dll", "System.Data.dll", "System.Xml.dll",
				typeof(xSQLController).Assembly.Location, typeof(IDataBridge).Assembly.Location });
			parameters.GenerateInMemory=string.IsNullOrEmpty(outputAssembly);
			if( !string.IsNullOrEmpty(outputAssembly) )
			{
				parameters.OutputAssembly=outputAssembly;
			}
			if( !string.IsNullOrEmpty(compilerOptions) )
			{
				parameters.CompilerOptions=compilerOptions;
			}
			if( !string.IsNullOrEmpty(tempDirectory) )
			{
				parameters.TempFiles=new TempFileCollection(tempDirectory);
			}

			CompilerResults results=new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source.ToString());
			// Any error fails the whole class, and the message lists each compiler error on its
			// own line.
			if( results.Errors.HasErrors )
			{
				StringBuilder messages=new StringBuilder("xSQL could not compile the stored procedures:");
				foreach( CompilerError error in results.Errors )
				{
					messages.Append("\n"+error.ToString());
				}
				throw new Exception(messages.ToString());
			}
			return results.CompiledAssembly;
		}

		#endregion

		#region Called by the generated code

		/// <summary>
		/// Convert a value to a column's type; null is DBNull.
		/// </summary>
		public static object ConvertValue( object value, Type type )
		{
			if( value==null || value==DBNull.Value )
			{
				return DBNull.Value;
			}
			// Uses the invariant culture, so the text "12.5" becomes 12.5m on any machine. A value
			// that cannot be converted makes ChangeType throw.
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Compare two values, both converted to type; a null never meets the comparison.
		/// </summary>
		public static bool Compare( object left, string op, object right, Type type )
		{
			left=ConvertValue(left, type);
			right=ConvertValue(right, type);
			// A null on either side gives false for every operator, "<>" included.
			if( left==DBNull.Value || right==DBNull.Value )
			{
				return false;
			}
			// Comparer.Default is given two values of the same type, which the conversions above
			// ensure.
			int result=Comparer.Default.Compare(left, right);
			switch( op )
			{
				case "=": return result==0;
				case "<>": return result!=0;
				case "<": return result<0;
				case ">": return result>0;
				case "<=": return result<=0;
				// The default case covers ">=", the last of the six operators the parser lets
				// through.
				default: return result>=0;
			}
		}

		#endregion
	}
}
