using System;
using System.Windows;

namespace JalraLia.NET.Common.Utils
{
	public static class ThreadHelper
	{
		/// <summary>
		/// Runs the action on the application's dispatcher, waiting for it when wait is set
		/// </summary>
		public static void ExecuteInMainDispatcher(Action action, bool wait)
		{
			if (wait)
			{
				Application.Current.Dispatcher.Invoke(action);
			}
			else
			{
				Application.Current.Dispatcher.BeginInvoke(action);
			}
		}
	}
}
