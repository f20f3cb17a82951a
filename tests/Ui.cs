using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Skybound.VisualStyles;

namespace Skybound.VisualStyles.Tests
{
	/// <summary>
	/// Runs every test body on one thread, as a Windows Forms program runs, inside one visual
	/// style context created before any control.
	/// </summary>
	static class Ui
	{
		private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
		public static VisualStyleContext Context;

		static Ui()
		{
			Thread thread = new Thread(delegate ()
			{
				Context = VisualStyleContext.Create();
				foreach (Action action in Work.GetConsumingEnumerable()) action();
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		public static void Run(Action test)
		{
			ExceptionDispatchInfo failure = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				Work.Add(delegate
				{
					try { test(); }
					catch (Exception ex) { failure = ExceptionDispatchInfo.Capture(ex); }
					finally { done.Set(); }
				});
				done.Wait();
			}
			if (failure != null) failure.Throw();
		}

		/// <summary>Shows the form and lets its windows be created and reported to the hook.</summary>
		public static void Show(Form form)
		{
			form.Show();
			Pump();
		}

		/// <summary>Handles the waiting messages, then goes idle as the message loop would.</summary>
		public static void Pump()
		{
			for (int i = 0; i < 5; i++)
			{
				Application.DoEvents();
				typeof(Application).GetMethod("RaiseIdle", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
					.Invoke(null, new object[] { EventArgs.Empty });
				Thread.Sleep(5);
			}
		}
	}
}
