/*
 * Serves built-in procedures that return metadata as DataSets: table names from the connection's
 * data bridge, field definitions for one table, and the names, parameters and attribute-based
 * table and column info of procedures found by reflection. Each public method checks the
 * connection, builds a DataSet with one table, fills it, and reports the row count through
 * recordsAffected. A procedure name is either a bare method name, resolved on this class, or
 * "assembly;class;method", resolved by loading the assembly and creating the class. The command
 * builder calls sp_getFieldDefinitions and sp_getStoredProcedureParameters by name and reads their
 * column names, so those names must stay stable.
 */
using System;
using System.Data;
using System.Reflection;

namespace Sage.Data.Pervasive
{
    /// <summary>
    /// These are system wide StoredProcedures.
    /// </summary>
    public class SystemStoredProcedures
    {
        public static DataSet sp_getTableNames(tsDbConnection dbConnection, out int recordsAffected)
        {
            recordsAffected = 0;
            // Both the connection and its bridge must be present, because the bridge answers
            // GetTableNames and GetFields.
            if (dbConnection == null || dbConnection.DataBridge == null)
            {
                throw new System.Exception("Bad Connection");
            }

            DataSet results = new DataSet();
            DataTable tableTable = new DataTable("TableNames");

            results.Tables.Add(tableTable);

            tableTable.Columns.Add("TableNames", typeof(string));

            // A null array from the bridge yields an empty table and a count of zero rather than
            // an exception.
            string[] tableNames = dbConnection.DataBridge.GetTableNames();

            if (tableNames != null)
            {
                foreach (string tableName in tableNames)
                {
                    tableTable.Rows.Add(new object[] { tableName });
                    recordsAffected++;
                }
            }

            return results;
        }

        public static DataSet sp_getStoredProcedureNames(string __paramStoredProcedureName, tsDbConnection dbConnection, out int recordsAffected)
        {
            recordsAffected = 0;
            if (dbConnection == null || dbConnection.DataBridge == null)
            {
                throw new System.Exception("Bad Connection");
            }

            DataSet results = new DataSet();
            DataTable spNamesTable = new DataTable("StoredProcedureNames");

            results.Tables.Add(spNamesTable);

            spNamesTable.Columns.Add("Names", typeof(string));

            // For a bare name this yields an instance of this class. For a two-part name it yields
            // null, and only the loop below adds rows.
            object procClass = GetInstance(__paramStoredProcedureName);

            if (procClass != null)
            {
                MethodInfo[] methods = procClass.GetType().GetMethods();
                foreach (MethodInfo method in methods)
                {
                    // Only public static methods count as procedures, so instance methods of the
                    // loaded class are skipped.
                    if (method.IsStatic && method.IsPublic)
                    {
                        spNamesTable.Rows.Add(new object[] { method.Name });
                        recordsAffected++;
                    }
                }
            }

            MethodInfo[] systemMethods = typeof(SystemStoredProcedures).GetMethods();
            foreach (MethodInfo method in systemMethods)
            {
                if (method.IsStatic && method.IsPublic)
                {
                    spNamesTable.Rows.Add(new object[] { method.Name });
                    recordsAffected++;
                }
            }

            return results;
        }

        public static DataSet sp_getStoredProcedureParameters(string __paramStoredProcedureName, tsDbConnection dbConnection, out int recordsAffected)
        {
            recordsAffected = 0;
            if (dbConnection == null || dbConnection.DataBridge == null)
            {
                throw new System.Exception("Bad Connection");
            }

            DataSet results = new DataSet();
            // The table is named after the method part, so "Lib.dll;Ns.Procs;sp_x" gives
            // "sp_x_Parameters".
            DataTable dt = new DataTable(GetProcedureName(__paramStoredProcedureName) + "_Parameters");

            results.Tables.Add(dt);

            dt.Columns.Add("ParameterName", typeof(string));
            dt.Columns.Add("DataType", typeof(string));

            object procClass = GetInstance(__paramStoredProcedureName);
            MethodInfo procMethod = null;
            if (procClass != null)
            {
                procMethod = procClass.GetType().GetMethod(GetProcedureName(__paramStoredProcedureName));
            }

            //
            // If we didn't find a method in the provided assembly, look
            // at the system methods.
            //
            if (procMethod == null)
            {
                procMethod = typeof(SystemStoredProcedures).GetMethod(GetProcedureName(__paramStoredProcedureName));
            }

            if (procMethod != null)
            {
                ParameterInfo[] paramInfo = procMethod.GetParameters();
                foreach (ParameterInfo param in paramInfo)
                {
                    // Listing stops at the first connection or bridge parameter, so that parameter
                    // and every one after it, such as the out recordsAffected count, is never
                    // reported.
                    if (param.ParameterType == typeof(IDataBridge) ||
                        param.ParameterType == typeof(tsDbConnection))
                    {
                        break;
                    }
                    // Each listed parameter is expected to start with "__param". Those seven
                    // characters are stripped and "@" is added, so __paramTableName becomes
                    // @TableName, the form that AddParameters in the command builder reads back.
                    string paramName = "@" + param.Name.Remove(0, "__param".Length);
                    dt.Rows.Add(new object[] { paramName, param.ParameterType });
                    recordsAffected++;
                }
            }

            return results;
        }

        public static DataSet sp_getFieldDefinitions(string __paramTableName, tsDbConnection dbConnection, out int recordsAffected)
        {
            if (dbConnection == null || dbConnection.DataBridge == null)
            {
                throw new System.Exception("Bad Connection");
            }

            // The four columns are untyped strings, so the builder turns DataType back into a Type
            // by its full name.
            ITSFieldInfo[] fis = dbConnection.DataBridge.GetFields(__paramTableName);
            DataTable fieldDefinitions = new DataTable();
            fieldDefinitions.Columns.Add("Name");
            fieldDefinitions.Columns.Add("Description");
            fieldDefinitions.Columns.Add("DataType");
            fieldDefinitions.Columns.Add("FieldNumber");

            foreach (ITSFieldInfo fieldInfo in fis)
            {
                fieldDefinitions.Rows.Add(new object[] { fieldInfo.Name, fieldInfo.Description, fieldInfo.DataType.FullName, fieldInfo.FieldNumber.ToString() });
            }

            DataSet ds = new DataSet();
            ds.Tables.Add(fieldDefinitions);
            // Here the count comes from the finished table rather than from a running total.
            recordsAffected = fieldDefinitions.Rows.Count;
            return ds;
        }

        public static DataSet sp_getStoredProcedureMetaInfo(string __paramStoredProcedureName, tsDbConnection dbConnection, out int recordsAffected)
        {
            recordsAffected = 0;
            if (dbConnection == null || dbConnection.DataBridge == null)
            {
                throw new System.Exception("Bad Connection");
            }

            DataSet results = new DataSet();
            DataTable dt = new DataTable(GetProcedureName(__paramStoredProcedureName) + "_MetaInfo");

            results.Tables.Add(dt);

            dt.Columns.Add("TableName", typeof(string));
            dt.Columns.Add("ColumnNames", typeof(string));

            // A two-part name gives no instance here, and there is no fallback lookup, so it
            // yields an empty table.
            object procClass = GetInstance(__paramStoredProcedureName);
            MethodInfo procMethod = null;
            if (procClass != null)
            {
                procMethod = procClass.GetType().GetMethod(GetProcedureName(__paramStoredProcedureName));
            }

            if (procMethod != null)
            {
                try
                {
                    //
                    // Get the Table Name from the Attribute
                    //
                    object[] metaInfo = procMethod.GetCustomAttributes(typeof(StoredProcedureTableNameAttribute), true);
                    object[] columnsInfo = procMethod.GetCustomAttributes(typeof(StoredProcedureColumnsAttribute), true);

                    // A row is added only when the method carries exactly one of each attribute.
                    // Otherwise, or if reading them throws, the table stays empty.
                    if (metaInfo.Length == 1 && columnsInfo.Length == 1)
                    {
                        dt.Rows.Add(new object[] { ((StoredProcedureTableNameAttribute)metaInfo[0]).StoredProcedureTableName,
                      ((StoredProcedureColumnsAttribute)columnsInfo[0]).Columns.ToString()});
                    }
                }
                catch
                {
                }
            }

            return results;
        }

        #region Private

        /// <summary>
        /// Splits on ';'. Three parts load the assembly at the first path and create the class
        /// named by the second with its default constructor, which gives null if that type is not
        /// found. One part gives an instance of this class. Any other count returns null.
        /// </summary>
        private static object GetInstance(string storedProcedureName)
        {
            object returnValue = null;

            string[] dllClassAndMethod = storedProcedureName.Split(';');
            if (dllClassAndMethod.Length == 3)
            {
                Assembly procAssembly = Assembly.LoadFrom(dllClassAndMethod[0]);
                returnValue = procAssembly.CreateInstance(dllClassAndMethod[1]);
            }
            else if (dllClassAndMethod.Length == 1)
            {
                returnValue = new SystemStoredProcedures();
            }

            return returnValue;
        }

        /// <summary>
        /// Picks the method name: the third of three parts, the second of two, or the whole string
        /// when there is no ';'. Four or more parts give an empty string.
        /// </summary>
        private static string GetProcedureName(string storedProcedureName)
        {
            string returnValue = "";

            string[] dllClassAndMethod = storedProcedureName.Split(';');
            if (dllClassAndMethod.Length == 3)
            {
                returnValue = dllClassAndMethod[2];
            }
            else if (dllClassAndMethod.Length == 2)
            {
                returnValue = dllClassAndMethod[1];
            }
            else if (dllClassAndMethod.Length == 1)
            {
                returnValue = storedProcedureName;
            }

            return returnValue;
        }


        #endregion Private

    }
}
