using System;

namespace Mars.Common.Tools
{
	/// <summary>
	/// Event arguments that carry one value.
	/// </summary>
	public class EventArgs<T> : EventArgs
	{
		public T Data { get; set; }
	}
}
