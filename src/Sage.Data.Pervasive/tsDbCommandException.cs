using System;

namespace Sage.Data.Pervasive
{
	/// <summary>
	/// Thrown by tsDbCommand.
	/// </summary>
	public class tsDbCommandException : Exception
	{
		/// <summary>
		/// The message is passed to Exception unchanged, and no inner exception is kept.
		/// </summary>
		public tsDbCommandException(string message) : base(message)
		{
		}
	}
}
