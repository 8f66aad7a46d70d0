using System;

namespace Sage.Data.Pervasive
{
	/// <summary>
	/// Thrown by tsDataReader.
	/// </summary>
	public class tsDataReaderException : Exception
	{
		public tsDataReaderException(string message) : base(message)
		{
		}
	}
}
