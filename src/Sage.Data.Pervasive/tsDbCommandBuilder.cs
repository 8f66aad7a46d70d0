using System;
using System.Data;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;

namespace Sage.Data.Pervasive
{
    /// <summary>
    /// tsDbCommandBuilder builds insert, update and delete commands for the first table of a Text
    /// select command. When the adapter's commands are stored procedures, it fills in their
    /// parameters instead.
    /// </summary>
    [ToolboxItem(false)]
    public class tsDbCommandBuilder : System.ComponentModel.Component
    {


        #region Constructor(s)

        /// <summary>
        /// Creates the builder and adds it to the given container.
        /// </summary>
        public tsDbCommandBuilder(System.ComponentModel.IContainer container)
        {
            // Generated parameters receive this container. The parameterless constructor leaves it
            // null.
            _parentContainer = container;
            container.Add(this);
            //
            // Required by the Win Forms Designer
            //
            InitializeComponent();
        }

        #endregion Constructor(s)


        #region Properties

        /// <summary>
        /// Gets or sets a <see cref="tsDbDataAdapter"/> for which to generate a <see cref="tsDbCommand"/>.
        /// </summary>
        public tsDbDataAdapter DataAdapter
        {
            get
            {
                return (_dataAdapter);
            }
            set
            {
                // Setting this regenerates the commands at once, so the adapter's SelectCommand
                // must already be set or a DataException is thrown.
                _dataAdapter = value;
                GenerateCommands();
            }
        }

        #endregion Properties


        #region Methods

        /// <summary>
        /// Before generation this returns the empty command from the field initializer, not null.
        /// </summary>
        public tsDbCommand GetDeleteCommand()
        {
            return (_deleteCommand);
        }

        public tsDbCommand GetInsertCommand()
        {
            return (_insertCommand);
        }

        public tsDbCommand GetUpdateCommand()
        {
            return (_updateCommand);
        }

        public void RefreshSchema()
        {
            GenerateCommands();
        }

        #endregion Methods


        public tsDbCommandBuilder()
        {
            //
            // Required by the Win Forms Designer
            //
            InitializeComponent();
        }

        /// <summary>
        /// Processess a StoredProcedure and uses it create the insert, update and delete
        /// commands.
        /// </summary>
        /// <param name="proc">StoredProcedure to parse.</param>
        /// <param name="connection"><see cref="IDbConnection"/> that contains tableInfo about the database.</param>
        public void ProcessStoredProcedure(StoredProcedure proc, IDbConnection connection)
        {
            // The procedure's first table must exist through this connection, because its field
            // definitions are fetched.
            _connection = connection;
            ProcessSelectCommand(proc);
        }

        #region Protected

        /// <summary>
        /// GenerateCommands takes the associated DataAdapter's SelectCommand and creates
        /// StoredProcedures that it can use to generate the insert, delete and update commands.
        /// </summary>
        protected void GenerateCommands()
        {
            if (_dataAdapter == null || _dataAdapter.SelectCommand == null)
            {
                throw new DataException("DataAdapter or SelectCommand not set.");
            }

            if (_dataAdapter.SelectCommand.CommandType == CommandType.Text)
            {
                //
                // In this case we are setting all of the commands.  Create a StoredProcedure from
                // the statement, and then call ProcessStoredProcedure();
                //
                _connection = _dataAdapter.SelectCommand.Connection;


                xSQLController xsql = new xSQLController();
                // Anything other than exactly one parsed procedure is rejected.
                ArrayList al = xsql.Parse(GenerateStoredProcedureText(_dataAdapter.SelectCommand));
                if (al.Count != 1)
                {
                    throw new Exception("unexpected results while parsing select command");
                }

                ProcessSelectCommand((StoredProcedure)al[0]);

                return;
            }


            // A stored-procedure select only gets its parameters filled. Insert, update and delete
            // commands are kept only where the adapter already supplies stored procedures, and the
            // last connection assigned wins.
            if (_dataAdapter.SelectCommand != null && _dataAdapter.SelectCommand.CommandType == CommandType.StoredProcedure)
            {
                _connection = _dataAdapter.SelectCommand.Connection;
                //
                // Create a select command based solely on the configured Selection StoredProcedure.
                AddParameters(_dataAdapter.SelectCommand);
            }

            if (_dataAdapter.UpdateCommand != null && _dataAdapter.UpdateCommand.CommandType == CommandType.StoredProcedure)
            {
                //
                // Use the existing configured UpdateCommand.
                //
                _connection = _dataAdapter.UpdateCommand.Connection;

                AddParameters(_dataAdapter.UpdateCommand);
                _updateCommand = _dataAdapter.UpdateCommand;
            }

            if (_dataAdapter.DeleteCommand != null && _dataAdapter.DeleteCommand.CommandType == CommandType.StoredProcedure)
            {
                _connection = _dataAdapter.DeleteCommand.Connection;
                //
                // Use the existing configured DeleteCommand.
                //
                AddParameters(_dataAdapter.DeleteCommand);
                _deleteCommand = _dataAdapter.DeleteCommand;
            }

            if (_dataAdapter.InsertCommand != null && _dataAdapter.InsertCommand.CommandType == CommandType.StoredProcedure)
            {
                _connection = _dataAdapter.InsertCommand.Connection;
                //
                // Use the existing configured InsertCommand.
                //
                AddParameters(_dataAdapter.InsertCommand);
                _insertCommand = _dataAdapter.InsertCommand;
            }
        }

        protected string GenerateStoredProcedureText(tsDbCommand command)
        {
            // For example, @Id with "select * from Items where Id=@Id" gives "Create Procedure
            // sp(@Id <type>) as select * from Items where Id=@Id".
            string query = "Create Procedure sp(";

            bool first = true;
            foreach (tsDbDataParameter parameter in command.Parameters)
            {
                if (first)
                {
                    query += string.Format("{0} {1}", parameter.ParameterName, parameter.CoreType.ToString());
                    first = false;
                }
                else
                {
                    query += string.Format(", {0} {1}", parameter.ParameterName, parameter.CoreType.ToString());
                }
            }

            query += string.Format(") as {0}", command.CommandText);
            return query;
        }

        /// <summary>
        /// ProcessSelectCommand, and StoredProcedure, parses the passed StoredProcedure,
        /// and calls CreateCommands with the result to create the insert, delete and update 
        /// commands.
        /// </summary>
        protected void ProcessSelectCommand(StoredProcedure sp)
        {
            //
            //  The Connection needs to be valid for us to proceed
            //  with the parsing of teh StoredProcedure, because it 
            //  uses them to get TableInfo about the database.
            //
            if (_connection == null)
            {
                throw new System.Data.DataException("No valid database connection exists.");
            }

            //
            // In order to get TableInfo, we need to create a Select StoredProcedure
            // to pass in to the database.
            //
            tsDbCommand spProcess = (tsDbCommand)_connection.CreateCommand();
            // Only TableNames[0], the first table of the select, is used. An empty TableNames
            // makes the indexer throw.
            spProcess.CommandText = "sp_getFieldDefinitions";
            spProcess.CommandType = CommandType.StoredProcedure;
            spProcess.Parameters.Add(new tsDbDataParameter("@TableName", sp.TableNames[0]));

            int recordsAffected = 0;
            DataSet tableInfoDataSet = (DataSet)spProcess.Execute(out recordsAffected);

            if (tableInfoDataSet == null)
            {
                //
                // The specified table may not exist in the database.
                //
                throw new System.Exception("Could not retrieve field definitions");
            }

            // The first table of the result holds the Name, Description, DataType and FieldNumber
            // rows.
            CreateCommands(sp, tableInfoDataSet.Tables[0]);
        }


        /// <summary>
        /// CreateCommands takes the StoredProcedure from ProcessSelectCommand and
        /// uses the field definitions retrieved from the sp_getFieldDefinitions 
        /// StoredProcedure to generate the insert, update and delete query strings.
        /// </summary>
        /// <param name="sp"><see cref="StoredProcedure"/>, the selection statement.</param>
        /// <param name="fieldDefinitions"><see cref="DataTable"/> containing the field definitions of the table.</param>

        protected void CreateCommands(StoredProcedure sp, DataTable fieldDefinitions)
        {
            //
            // First create the strings that we need in all of the passed StoredProcedures.
            //
            StringCollection SelectFields = RetrieveSelectFields(sp);

            // Each run replaces all three commands, dropping any parameters set on the earlier
            // ones.
            _insertCommand = (tsDbCommand)_connection.CreateCommand();
            _insertCommand.CommandType = CommandType.Text;
            _updateCommand = (tsDbCommand)_connection.CreateCommand();
            _updateCommand.CommandType = CommandType.Text;
            _deleteCommand = (tsDbCommand)_connection.CreateCommand();
            _deleteCommand.CommandType = CommandType.Text;


            string insertColumns = string.Format("insert into {0} (", sp.TableNames[0]);
            string updateSet = string.Format("update {0} SET ", sp.TableNames[0]);
            string deleteFrom = string.Format("delete from {0} ", sp.TableNames[0]);

            string insertValues = " VALUES(";
            string whereClause = " WHERE ";

            bool first = true;
            foreach (string field in SelectFields)
            {
                // Each column gets two parameters: "Qty" gives "@Qty" and "@Original_Qty".
                string column = field.Trim();
                // This is null when the name is not a column of the table, e.g. an alias.
                Type fieldType = GetFieldType(column, fieldDefinitions);
                string fieldName = "@" + column;
                string originalFieldName = "@Original_" + column;

                // Insert reads Proposed values. Update sets Current values and matches on
                // Original, and delete matches on Original, so a row changed since it was read
                // matches nothing.
                _insertCommand.Parameters.Add(new tsDbDataParameter(_parentContainer, fieldName, fieldType, 0, column, ParameterDirection.Input, DataRowVersion.Proposed));

                _updateCommand.Parameters.Add(new tsDbDataParameter(_parentContainer, fieldName, fieldType, 0, column, ParameterDirection.Input, DataRowVersion.Current));
                _updateCommand.Parameters.Add(new tsDbDataParameter(_parentContainer, originalFieldName, fieldType, 0, column, ParameterDirection.Input, DataRowVersion.Original));

                _deleteCommand.Parameters.Add(new tsDbDataParameter(_parentContainer, originalFieldName, fieldType, 0, column, ParameterDirection.Input, DataRowVersion.Original));

                if (first)
                {
                    insertColumns += string.Format(" {0}", column);
                    updateSet += string.Format(" {0}={1}", column, fieldName);
                    insertValues += string.Format(" {0}", fieldName);
                    whereClause += string.Format(" {0}={1}", column, originalFieldName);
                }
                else
                {
                    insertColumns += string.Format(", {0}", column);
                    updateSet += string.Format(", {0}={1}", column, fieldName);
                    insertValues += string.Format(", {0}", fieldName);
                    whereClause += string.Format(" and {0}={1}", column, originalFieldName);
                }

                first = false;
            }

            // For columns Id and Qty of Items this gives "insert into Items ( Id, Qty)  VALUES(
            // @Id, @Qty)" and the where clause " WHERE  Id=@Original_Id and Qty=@Original_Qty".
            _insertCommand.CommandText = string.Format("{0}) {1})", insertColumns, insertValues);

            _updateCommand.CommandText = string.Format("{0} {1}", updateSet, whereClause);

            _deleteCommand.CommandText = string.Format("{0} {1}", deleteFrom, whereClause);
        }

        /// <summary>
        /// Asks sp_getStoredProcedureParameters for the command's procedure and adds each parameter
        /// the command lacks.
        /// </summary>
        private void AddParameters(tsDbCommand command)
        {
            //
            //  The Connection needs to be valid for us to proceed
            //  with the parsing of teh StoredProcedure, because it 
            //  uses them to get TableInfo about the database.
            //
            if (_connection == null)
            {
                throw new System.Data.DataException("No valid database connection exists.");
            }

            //
            // In order to get Parameter information, we call the
            // sp_getStoredProcedureParameters StoredProcedure.
            // 
            tsDbCommand spProcess = command.Connection.CreateCommand();
            spProcess.CommandText = "sp_getStoredProcedureParameters";
            spProcess.CommandType = CommandType.StoredProcedure;
            spProcess.Parameters.Add(new tsDbDataParameter("@StoredProcedureName", command.CommandText));

            int recordsAffected = 0;
            DataSet storedProcInfoDataSet = (DataSet)spProcess.Execute(out recordsAffected);

            foreach (DataRow parameterRow in storedProcInfoDataSet.Tables[0].Rows)
            {
                string name = (string)parameterRow["ParameterName"];
                string type = (string)parameterRow["DataType"];
                // Every "@" is removed, not only the leading one.
                string columnName = name.Replace("@", "");
                DataRowVersion rowVersion = DataRowVersion.Current;

                // "@Original_Qty" maps to column "Qty" with the Original version. A bare
                // "Original_" keeps its name and the Current version.
                if (columnName.Length > "Original_".Length &&
                    columnName.Substring(0, "Original_".Length) == "Original_")
                {
                    columnName = columnName.Substring("Original_".Length, columnName.Length - "Original_".Length);
                    rowVersion = DataRowVersion.Original;
                }

                // Parameters already present by name keep their existing settings.
                if (((IDataParameterCollection)command.Parameters).Contains(name))
                {
                    continue;
                }

                // Type.GetType returns null for a type name it cannot resolve.
                command.Parameters.Add(new tsDbDataParameter(name, Type.GetType(type), 0, columnName, ParameterDirection.Input, rowVersion));
            }
        }

        /// <summary>
        /// Returns the type of the first row whose Name matches exactly, case included, or null if
        /// none does.
        /// </summary>
        protected Type GetFieldType(string field, DataTable fieldDefinitions)
        {
            Type returnValue = null;
            foreach (DataRow row in fieldDefinitions.Rows)
            {
                if ((string)row["Name"] == field)
                {
                    returnValue = Type.GetType((string)row["DataType"]);
                    break;
                }
            }
            return (returnValue);
        }

        protected StringCollection RetrieveSelectFields(StoredProcedure sp)
        {
            // A lone "*" becomes every column of the first table, in the order
            // sp_getFieldDefinitions returns them. Any other list is used as written and trimmed
            // later.
            if (sp.SelectFields.Count == 1 && sp.SelectFields[0] == "*")
            {
                //
                // In order to get TableInfo, we need to create a Select StoredProcedure
                // to pass in to the database.
                //
                tsDbCommand spProcess = (tsDbCommand)_connection.CreateCommand();
                spProcess.CommandText = "sp_getFieldDefinitions";
                spProcess.CommandType = CommandType.StoredProcedure;
                spProcess.Parameters.Add(new tsDbDataParameter("@TableName", sp.TableNames[0]));

                int recordsAffected = 0;
                DataSet tableInfoDataSet = (DataSet)spProcess.Execute(out recordsAffected);
                StringCollection returnValue = new StringCollection();

                foreach (DataRow row in tableInfoDataSet.Tables[0].Rows)
                {
                    returnValue.Add((string)row["Name"]);
                }

                return (returnValue);
            }
            else
            {
                return (sp.SelectFields);
            }
        }

        #endregion Protected

        #region Instance Variables

        /// <summary>
        /// <see cref="DataAdapter"/>
        /// </summary>
        private tsDbDataAdapter _dataAdapter = null;

        /// <summary>
        /// <see cref="IContainer"/>, the container associated with <see cref="_dataAdapter"/>.
        /// </summary>
        private IContainer _parentContainer = null;

        /// <summary>
        /// <see cref="IDbConnection"/>, the connection used to communicate with the database.
        /// </summary>
        private System.Data.IDbConnection _connection = null;

        /// <summary>
        /// These are the current Commands referenced by the Get[Command]Commands.
        /// </summary>
        private tsDbCommand _selectCommand = new tsDbCommand();
        /// <summary>
        /// These empty commands mean the getters return a command rather than null before any
        /// generation.
        /// </summary>
        private tsDbCommand _insertCommand = new tsDbCommand();
        private tsDbCommand _deleteCommand = new tsDbCommand();
        private tsDbCommand _updateCommand = new tsDbCommand();

        //
        // Required by the Win Forms Designer
        //
        private System.ComponentModel.Container components = null;


        #endregion Instance Variables

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        protected void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
