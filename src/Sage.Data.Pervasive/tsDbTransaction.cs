using System.Data;

namespace Sage.Data.Pervasive
{
	/// <summary>
	/// tsDbTransaction class
	/// </summary>
	public class tsDbTransaction : IDbTransaction
	{
		ITSTransaction _transaction=null;
		IDbConnection _associatedConnection=null;

		/// <summary>
		/// BeginTransaction
		/// </summary>
		/// <param name="assocConnection"></param>
		public void BeginTransaction( IDbConnection assocConnection )
		{
			_associatedConnection=assocConnection;
			// Any other connection type is stored but gets no transaction, so Commit and Rollback
			// require BeginTransaction with a tsDbConnection first.
			if( _associatedConnection is tsDbConnection )
			{
				_transaction=((tsDbConnection)_associatedConnection).DataBridge.GetTransaction();
				_transaction.BeginTransaction();
			}
		}

		/// <summary>
		/// Rollback
		/// </summary>
		public void Rollback()
		{
			_transaction.RollbackTransaction();
		}

		/// <summary>
		/// Commit
		/// </summary>
		public void Commit()
		{
			_transaction.CommitTransaction();
		}

		/// <summary>
		/// Connection property.
		/// </summary>
		public IDbConnection Connection
		{
			get{return _associatedConnection;}
		}

		/// <summary>
		/// IsolationLevel Property
		/// </summary>
		public IsolationLevel IsolationLevel
		{
			// Always reports ReadUncommitted; nothing here asks the underlying transaction for its
			// level.
			get{return IsolationLevel.ReadUncommitted;}
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
		}
	} // class tsDbTransaction
}
