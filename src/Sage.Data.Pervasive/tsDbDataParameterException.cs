using System;

namespace Sage.Data.Pervasive
{
	/// <summary>
	/// Thrown by tsDbDataParameter.
	/// </summary>
	public class tsDbDataParameterException : Exception
	{
		/// <summary>
		/// Raised for unsupported types and unknown parameter names; it carries only a message.
		/// </summary>
		public tsDbDataParameterException(string message) : base(message)
		{
		}
	}
}
