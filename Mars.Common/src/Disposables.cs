using System;
using System.Collections.Generic;

namespace Mars.Common
{
	/// <summary>
	/// Runs an action when disposed.
	/// </summary>
	public class Disposable : IDisposable
	{
		private Action action;

		public Disposable(Action action)
		{
			this.action = action;
		}

		public void Dispose()
		{
			var run = action;
			action = null;
			run?.Invoke();
		}
	}

	/// <summary>
	/// Disposes what was added, last added first.
	/// </summary>
	public class AggregatedDisposable : IDisposable
	{
		private readonly Stack<IDisposable> items = new Stack<IDisposable>();

		public void Add(IDisposable item)
		{
			items.Push(item);
		}

		public void Dispose()
		{
			while (items.Count > 0)
				items.Pop().Dispose();
		}
	}
}
