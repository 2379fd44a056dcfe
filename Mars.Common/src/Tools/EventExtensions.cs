using System;

namespace Mars.Common.Tools
{
	public static class EventExtensions
	{
		/// <summary>
		/// Raises the event only when a handler is attached.
		/// </summary>
		public static void RaiseSafe(this EventHandler handler, object sender, EventArgs e)
		{
			if (handler != null)
				handler(sender, e);
		}

		public static void RaiseSafe<T>(this EventHandler<T> handler, object sender, T e)
		{
			if (handler != null)
				handler(sender, e);
		}
	}
}
