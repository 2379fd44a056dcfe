using System;

namespace Mars.Common.Exceptions
{
	/// <summary>
	/// A folder the program needs could not be made.
	/// </summary>
	public class DirectoryCreateException : Exception
	{
		public DirectoryCreateException(string path, Exception inner)
			: base(string.Format("Cannot create folder '{0}': {1}", path, inner.Message), inner)
		{
		}
	}
}
