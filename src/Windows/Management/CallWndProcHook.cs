namespace Skybound.Windows.Management
{
	using System;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using Skybound.Windows.InteropServices;

	/// <summary>
	/// A hook that may be used to intercept messages sent to any window associated with the current thread.
	/// </summary>
	internal class CallWndProcHook : NativeHook
	{
		/// <summary>
		/// WH_CALLWNDPROC sees each message before the target window procedure runs.
		/// </summary>
		private const int WH_CALLWNDPROC = 4;

		public CallWndProcHook(IMessageFilter filter)
			: base(WH_CALLWNDPROC)
		{
			MessageFilter = filter;
		}

		/// <summary>
		/// Creates the delegate that is used to process the hook.
		/// </summary>
		/// <returns>
		/// A delegate which handles the hook.
		/// </returns>
		protected override Delegate CreateHookMethod()
		{
			return new CallWndProcMethod(OnCallWndProc);
		}

		/// <summary>
		/// The method that is used to process the hook.
		/// </summary>
		/// <remarks>
		/// WM_CREATE messages are passed to the message filter before the next hook in the chain is called.
		/// </remarks>
		/// <param name="nCode">References the nCode parameter used in the CallWndProc method.</param>
		/// <param name="wParam">References the wParam parameter used in the CallWndProc method.</param>
		/// <param name="cwp">References the message structure passed to the CallWndProc method.</param>
		/// <returns>An integer value that indicates the hook method's "return" value.</returns>
		private int OnCallWndProc(int nCode, IntPtr wParam, ref CWPSTRUCT cwp)
		{
			// An exception must not cross back into native code, so any error is passed to
			// Application.OnThreadException and 0 is returned.
			try
			{
				if (nCode == 0) // HC_ACTION
				{
					// Only WM_CREATE goes to the filter, and the filter sees it before the window
					// handles it. Its result is ignored, so the message is never blocked.
					if (cwp.Message == Msgs.WM_CREATE)
					{
						Message msg = Message.Create(cwp.HWnd, cwp.Message, cwp.WParam, cwp.LParam);
						MessageFilter.PreFilterMessage(ref msg);
					}
				}

				// The next hook is always called, so other hooks in the chain still receive the
				// message.
				return CallNextHookEx(Handle, nCode, wParam, ref cwp);
			}
			catch (Exception ex)
			{
				Application.OnThreadException(ex);
			}

			return 0;
		}

		[DllImport("user32", EntryPoint="CallNextHookEx", CharSet=CharSet.Auto, CallingConvention=CallingConvention.StdCall)]
		private static extern int CallNextHookEx(IntPtr hHook, int nCode, IntPtr wParam, ref CWPSTRUCT cwp);

		/// <summary>Stores a reference to the current message filter object.</summary>
		private IMessageFilter MessageFilter;

		/// <summary>
		/// Field order follows the native CWPSTRUCT: lParam, wParam, message, hwnd.
		/// </summary>
		private struct CWPSTRUCT
		{
			public IntPtr LParam;
			public IntPtr WParam;
			public int Message;
			public IntPtr HWnd;
		}

		/// <summary>Represents the CallWndProcHook method signature.</summary>
		private delegate int CallWndProcMethod(int nCode, IntPtr wParam, ref CWPSTRUCT cwp);
	}
}
