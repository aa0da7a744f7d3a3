using System;
using System.Threading;

namespace ObnoTec.Extensions
{
	public static class ThreadHelper
	{
		/// <summary>
		/// Runs the action on a new named background thread, then completed when it is not null.
		/// </summary>
		public static void Start(Action action, Action completed, string name, ThreadPriority priority)
		{
			var thread = new Thread(() =>
			{
				action();
				completed?.Invoke();
			})
			{
				Name = name,
				Priority = priority,
				IsBackground = true
			};

			thread.Start();
		}
	}
}
