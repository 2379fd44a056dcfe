using System;
using System.Reactive.Concurrency;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Mars.inPhoto.Core.Concurrency
{
	public static class SchedulerExtensions
	{
		/// <summary>
		/// Runs the action on the scheduler and waits for it; its exception is thrown here.
		/// </summary>
		public static void ScheduleAndWait(this IScheduler scheduler, Action action)
		{
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				scheduler.Schedule(() =>
				{
					try
					{
						action();
					}
					catch (Exception ex)
					{
						error = ex;
					}
					done.Set();
				});
				done.Wait();
			}
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}
	}
}
