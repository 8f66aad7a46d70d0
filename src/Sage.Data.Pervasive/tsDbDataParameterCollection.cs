/*
 * Keeps parameters in insertion order in one ArrayList and exposes them through
 * IDataParameterCollection, IList and ICollection. Every lookup by name goes through GetIndex, a
 * linear scan that returns the first match or -1. Both string-indexer setters add the value when
 * the name is missing, so they double as an add-or-replace. The typed getter is the one
 * tsDbCommand.Execute uses when it resolves "@name" parameters.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Data;

namespace Sage.Data.Pervasive
{
	/// <summary>
	/// tsDataParameterCollection class.  Collection object of tsDbDataParameters
	/// </summary>
	[ListBindable(false)]
	public class tsDataParameterCollection : System.Data.IDataParameterCollection
	{
		/// <summary>
		/// Collection data
		/// </summary>
		private ArrayList _values = new ArrayList();

		#region IDataParameterCollection Members

		object IDataParameterCollection.this[string parameterName]
		{
			get
			{
				int index = this.GetIndex(parameterName);
				// An unknown name gives -1 here, which ArrayList rejects with
				// ArgumentOutOfRangeException; no descriptive exception is thrown on this path.
				return this._values[index];
			}

			set
			{
				int index = this.GetIndex(parameterName);
				// Replacing keeps the parameter's position, while a new name goes to the end,
				// which is the order SetupCreate uses to build the procedure signature.
				if (index == -1) {
					this._values.Add(value);
					return;
				}
				this._values[index] = value;
			}
		}

		void IDataParameterCollection.RemoveAt(string parameterName)
		{
			int index = this.GetIndex(parameterName);
			// As with the getter, a missing name makes RemoveAt(-1) throw
			// ArgumentOutOfRangeException.
			this._values.RemoveAt(index);
		}

		bool IDataParameterCollection.Contains(string parameterName)
		{
			int index = this.GetIndex(parameterName);
			return (index != -1);
		}

		int IDataParameterCollection.IndexOf(string parameterName)
		{
			return this.GetIndex(parameterName);
		}

		#endregion

		#region Protected Members

		protected ArrayList List
		{
			get
			{
				return this._values;
			}
		}

		#endregion

		#region Functional Code

		/// <summary>
		/// Add a parameter
		/// </summary>
		/// <param name="param"></param>
		/// <returns></returns>
		public tsDbDataParameter Add(tsDbDataParameter param)
		{
			this._values.Add(param);
			return param;
		}

		/// <summary>
		/// Add a range of parameters
		/// </summary>
		/// <param name="parameters"></param>
		public void AddRange(tsDbDataParameter[] parameters)
		{
			foreach (tsDbDataParameter parameter in parameters)
				this._values.Add(parameter);
		}

		/// <summary>
		/// give a reference to the data, access rather, case insensitive parameter name.
		/// </summary>
		public tsDbDataParameter this[string parameterName]
		{
			get
			{
				int index = this.GetIndex(parameterName);
				if (index == -1)
				{
					// The hint exists because names are matched exactly, so "id" does not find
					// "@id".
					throw new tsDbDataParameterException( String.Format("{0} not found.  Did you forget the @?", parameterName));
				}
				return (tsDbDataParameter)this._values[index];
			}

			set
			{
				int index = this.GetIndex(parameterName);
				if (index == -1) {
					this._values.Add(value);
					return;
				}
				this._values[index] = value;
			}
		}

		#endregion

		#region IList Members

		bool IList.IsReadOnly
		{
			get { return false;}
		}

		object IList.this[int index]
		{
			get
			{
				// Out-of-range reads return null instead of throwing, so a caller cannot tell them
				// apart from a stored null.
				if(index < 0 || index >= _values.Count)
				{
					return null;
				}
				return _values[index]; 
			}
			set
			{
				if(index < 0 || index >= _values.Count)
				{
					return;
				}
				_values[index] = value; 
			}
		}

		void IList.RemoveAt (int index)
		{
			// Out-of-range removals are ignored silently, but Insert below passes any index
			// straight to ArrayList, which can throw.
			if(index<0 || index>=_values.Count)
			{
				return;
			}
			_values.RemoveAt (index);
		}

		void IList.Insert( int index, object value )
		{
			_values.Insert(index, value);
		}

		void IList.Remove( object value )
		{
			_values.Remove(value);
		}

		bool IList.Contains( object value )
		{
			return _values.Contains(value);
		}		

		void IList.Clear ()
		{
			_values.Clear();
		}

		int IList.IndexOf( object value )
		{
			return _values.IndexOf(value);
		}

		int IList.Add( object value )
		{
			return _values.Add(value);
		}

		bool IList.IsFixedSize
		{
			get { return false;}
		}

		#endregion


		#region ICollection Members

		public bool IsSynchronized
		{
			get {return _values.IsSynchronized;}
		}

		public int Count
		{
			get { return _values.Count; }
		}

		public void CopyTo (Array array, int index)
		{
			_values.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get { return _values.SyncRoot;}
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator ()
		{
			return _values.GetEnumerator ();
		}

		#endregion

		private int GetIndex(string parameterName)
		{
			// The comparison uses string ==, which is ordinal and case-sensitive. With duplicate
			// names the first entry wins. Any element that is not an IDataParameter makes the cast
			// throw InvalidCastException.
			for (int i = 0; i < _values.Count; i++)
				if (((IDataParameter)_values[i]).ParameterName == parameterName)
					return i;
			return -1;
		}
	}
}
