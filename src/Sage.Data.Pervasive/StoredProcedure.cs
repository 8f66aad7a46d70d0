using System.Collections;
using System.Collections.Specialized;
using System.Reflection;

namespace Sage.Data.Pervasive
{
	/// <summary>
	/// StoredProcedure: one CREATE PROCEDURE as xSQLController parses it, the C# it generates for it
	/// and, once compiled, the assembly and class that hold it.
	/// </summary>
	public class StoredProcedure
	{
		/// <summary>
		/// The procedure's name, its parameters (@name) and their .NET type names.
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Each entry in ParameterNames pairs with the entry at the same index in ParameterTypes.
		/// </summary>
		public StringCollection ParameterNames { get; } = new StringCollection();
		public StringCollection ParameterTypes { get; } = new StringCollection();

		/// <summary>
		/// SELECT, INSERT, UPDATE or DELETE.
		/// </summary>
		public string Statement { get; set; }

		/// <summary>
		/// The statement's tables in order, and the selected columns as written ("*" alone for a star).
		/// </summary>
		public StringCollection TableNames { get; } = new StringCollection();
		/// <summary>
		/// tsDbCommandBuilder expands a lone "*" into every column of the first table, using
		/// sp_getFieldDefinitions.
		/// </summary>
		public StringCollection SelectFields { get; } = new StringCollection();

		/// <summary>
		/// The columns an INSERT or UPDATE sets, and their values.
		/// </summary>
		public StringCollection Columns { get; } = new StringCollection();
		public StringCollection Values { get; } = new StringCollection();

		/// <summary>
		/// The WHERE condition: "(", ")", "AND", "OR" and comparisons (string[] { value, operator, value }).
		/// </summary>
		public ArrayList Where { get; } = new ArrayList();

		/// <summary>
		/// The generated C# method.
		/// </summary>
		public string Code { get; set; }

		/// <summary>
		/// tsDbCommand throws with Errors as its message when any parsed procedure has Valid false.
		/// </summary>
		public bool Valid { get; set; } = true;
		public string Errors { get; set; } = "";
		/// <summary>
		/// These are set only after compilation. spClass becomes the object on which tsDbCommand
		/// invokes the method "sp".
		/// </summary>
		public Assembly spAssembly { get; set; }
		public object spClass { get; set; }
	}
}
