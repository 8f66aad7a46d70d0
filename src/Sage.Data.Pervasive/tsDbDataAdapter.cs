/*
 * Adapts DbDataAdapter to tsDbCommand objects. The four commands live in private fields that the
 * typed properties and the explicit IDbDataAdapter properties both read and write, so a command
 * set through either view is seen through the other. Row update events are created as the
 * tsRowUpdatingEventArgs and tsRowUpdatedEventArgs subclasses, whose constructors only pass their
 * arguments to the base types. tsDbCommandBuilder reads SelectCommand and the other three
 * properties to decide which commands to generate or reuse.
 */
using System.Data;
using System.ComponentModel;

namespace Sage.Data.Pervasive
{
    /// <summary>
    /// Data adapter that works with <see cref="tsDbCommand"/> objects and
    /// implements IDbDataAdapter.
    /// </summary>
    /// <see cref="IDbDataAdapter"/>
    [System.ComponentModel.DesignerAttribute("Sage.Design.DataDesigner")]
    public class tsDbDataAdapter : System.Data.Common.DbDataAdapter, IDbDataAdapter
    {
        #region Constructor(s)

        public tsDbDataAdapter()
        {
        }


        #endregion Constructor(s)


        #region Overrides

        /// <summary>
        /// The base class calls this during Update for each row; it returns the ts subclass built
        /// from the same four arguments.
        /// </summary>
        protected override System.Data.Common.RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow row, IDbCommand command, StatementType type, System.Data.Common.DataTableMapping tableMapping)
        {
            return new Sage.Data.Pervasive.tsRowUpdatedEventArgs(row, command, type, tableMapping);
        }

        protected override System.Data.Common.RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow row, IDbCommand command, StatementType type, System.Data.Common.DataTableMapping tableMapping)
        {
            return new Sage.Data.Pervasive.tsRowUpdatingEventArgs(row, command, type, tableMapping);
        }

        /// <summary>
        /// The base implementation is not called, and nothing is done with the event arguments
        /// after a row is updated.
        /// </summary>
        protected override void OnRowUpdated(System.Data.Common.RowUpdatedEventArgs value)
        {
        }

        /// <summary>
        /// Likewise ignores the arguments before each row is sent.
        /// </summary>
        protected override void OnRowUpdating(System.Data.Common.RowUpdatingEventArgs value)
        {
        }

        /// <summary>
        /// Null is allowed, and a null value makes the command builder leave its own update command
        /// in place.
        /// </summary>
        public tsDbCommand UpdateCommand
        {
            get { return _updateCommand; }
            set { _updateCommand = value; }
        }

        /// <summary>
        /// The command builder throws if this is null, and when its CommandType is Text it
        /// generates the insert, update and delete commands from it.
        /// </summary>
        public tsDbCommand SelectCommand
        {
            get { return _selectCommand; }
            set { _selectCommand = value; }
        }

        public tsDbCommand DeleteCommand
        {
            get { return _deleteCommand; }
            set { _deleteCommand = value; }
        }

        public tsDbCommand InsertCommand
        {
            get { return _insertCommand; }
            set { _insertCommand = value; }
        }

        /// <summary>
        /// The explicit interface setters cast to tsDbCommand, so assigning any other IDbCommand
        /// throws InvalidCastException, while null is stored as is.
        /// </summary>
        System.Data.IDbCommand IDbDataAdapter.UpdateCommand
        {
            get { return _updateCommand; }
            set
            {
                _updateCommand = (tsDbCommand)value;
            }
        }

        System.Data.IDbCommand IDbDataAdapter.SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                _selectCommand = (tsDbCommand)value;
            }
        }

        System.Data.IDbCommand IDbDataAdapter.DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                _deleteCommand = (tsDbCommand)value;
            }
        }

        System.Data.IDbCommand IDbDataAdapter.InsertCommand
        {
            get { return _insertCommand; }
            set
            {
                _insertCommand = (tsDbCommand)value;
            }
        }

        #endregion Overrides

        #region Instance Variables

        /// <summary>
        /// Used to say where the original select command came from.
        /// </summary>
        private tsDbCommand _selectCommand = null;

        /// <summary>
        /// Original InsertCommand from the user.
        /// </summary>
        private tsDbCommand _insertCommand = null;

        /// <summary>
        /// Original DeleteCommand from the user.
        /// </summary>
        private tsDbCommand _deleteCommand = null;

        /// <summary>
        /// Original UpdateCommand from the user.
        /// </summary>
        private tsDbCommand _updateCommand = null;

        #endregion Instance Variables

    }

    /// <summary>
    /// For source compatibility with system.Data.
    /// </summary>
    public class tsRowUpdatingEventArgs : System.Data.Common.RowUpdatingEventArgs
    {
        public tsRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType type, System.Data.Common.DataTableMapping tableMapping) :
            base(row, command, type, tableMapping)
        {
        }
    }

    /// <summary>
    /// For source compatibility with system.Data.
    /// </summary>
    public class tsRowUpdatedEventArgs : System.Data.Common.RowUpdatedEventArgs
    {
        public tsRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType type, System.Data.Common.DataTableMapping tableMapping) :
            base(row, command, type, tableMapping)
        {
        }
    }
}
