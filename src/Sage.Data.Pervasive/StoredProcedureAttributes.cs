using System;

namespace Sage.Data.Pervasive
{
	/// <summary>
	/// Names the table a caller's stored procedure reads (sp_getStoredProcedureMetaInfo).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class StoredProcedureTableNameAttribute : Attribute
	{
		string _storedProcedureTableName;

		/// <summary>
		/// sp_getStoredProcedureMetaInfo adds a row only when the method carries both this
		/// attribute and StoredProcedureColumnsAttribute.
		/// </summary>
		public StoredProcedureTableNameAttribute(string storedProcedureTableName)
		{
			_storedProcedureTableName=storedProcedureTableName;
		}

		public string StoredProcedureTableName
		{
			get{return _storedProcedureTableName;}
		}
	}

	/// <summary>
	/// Names the columns a caller's stored procedure returns (sp_getStoredProcedureMetaInfo).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class StoredProcedureColumnsAttribute : Attribute
	{
		string _columns;

		/// <summary>
		/// The columns are passed through as one string and are never split here.
		/// </summary>
		public StoredProcedureColumnsAttribute(string columns)
		{
			_columns=columns;
		}

		public string Columns
		{
			get{return _columns;}
		}
	}
}
