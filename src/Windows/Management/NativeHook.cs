using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Skybound.Windows.Management
{
	/// <summary>
	/// Provides an interface to a control's hook.
	/// </summary>
	/// <remarks>
	/// <para>A control's hook procedure is called whenever a message has been read from the message queue, but before
	/// an application recieves it.</para>
	/// </remarks>
	internal abstract class NativeHook : IDisposable
	{
		[DllImport("user32", CharSet=CharSet.Auto, CallingConvention=CallingConvention.StdCall)]
		private static extern IntPtr SetWindowsHookEx(int idHook, Delegate lpfn, IntPtr hInstance, int threadId);
		[DllImport("user32", CharSet=CharSet.Auto, CallingConvention=CallingConvention.StdCall)]
		public static extern bool UnhookWindowsHookEx(IntPtr hHook);

		/// <summary>Specifies the type of hook.</summary>
		private int HookType;
		// Need to pin the object to keep it from being garbage collected.
		GCHandle ProcHandle;

		bool _Enabled;
		IntPtr _Handle;

		/// <summary>Creates the hook method.</summary>
		protected abstract Delegate CreateHookMethod();

		/// <summary>Initialises the control's hook.</summary>
		protected NativeHook(int hookType)
		{
			HookType = hookType;
		}

		static NativeHook()
		{
			// Resolves both user32 imports once, when the type is first used, so a missing export
			// fails here and not during the first hook call.
			Marshal.PrelinkAll(typeof(NativeHook));
		}

		~NativeHook()
		{
			Dispose();
		}

		/// <summary>Releases the unmanaged resources used by the hook.</summary>
		public void Dispose()
		{
			Enabled = false;
		}

		/// <summary>Registers the hook.</summary>
		private void Register(IntPtr hInstance, int threadID)
		{
			if (Handle != IntPtr.Zero)
				throw new InvalidOperationException("The current hook is already registered.");

			Delegate hookMethod = CreateHookMethod();
			// Prevent the GC from collecting the delegate.
			ProcHandle = GCHandle.Alloc(hookMethod);
			_Handle = SetWindowsHookEx(HookType, hookMethod, hInstance, threadID);
		}

		/// <summary>Unregisters the hook.</summary>
		private void Unregister()
		{
			if (Handle != IntPtr.Zero)
			{
				UnhookWindowsHookEx(Handle);
				if (ProcHandle.IsAllocated)
					ProcHandle.Free();
				// Clearing the handle lets Register run again.
				_Handle = IntPtr.Zero;
			}
		}


		/// <summary>Gets or sets whether the hook is enabled.</summary>
		/// <value>The default is <see langword="false"/>.</value>
		public bool Enabled
		{
			get { return _Enabled; }
			set
			{
				// Setting the same value twice does nothing.
				if (value && !_Enabled)
					Register(IntPtr.Zero, AppDomain.GetCurrentThreadId());
				else if (!value && _Enabled)
					Unregister();
				_Enabled = value;
			}
		}


		/// <summary>Returns the handle of the current hook.</summary>
		/// <value>The default value is <see cref="IntPtr.Zero"/>. This value is automatically set after a successful call to
		/// <see cref="NativeHook.Register"/>.</value>
		public IntPtr Handle
		{
			get { return _Handle; }
		}
	}
}
