// Stand-in for the Windows API on Mono: not part of the library. Hands the native trampolines
// in libwinstandin.so the managed functions that do the work over Mono's controls and System.Drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace WindowsStandIn
{
	/// <summary>
	/// Install takes a native setter function and, for each delegate that User, Gdi and Theme
	/// return from Entries, passes it the delegate's method name as an ANSI string together with a
	/// function pointer for that delegate. The delegates are kept in Installed so they stay alive
	/// for as long as native code holds their pointers. Objects live in one locked table under
	/// handles issued by Add, and helper methods read and write RECT memory and read strings.
	/// </summary>
	delegate IntPtr P_();
	delegate IntPtr P_P(IntPtr a);
	delegate IntPtr P_I(int a);
	delegate IntPtr P_PP(IntPtr a, IntPtr b);
	delegate IntPtr P_II(int a, int b);
	delegate IntPtr P_III(int a, int b, int c);
	delegate IntPtr P_IIII(int a, int b, int c, int d);
	delegate IntPtr P_PII(IntPtr a, int b, int c);
	delegate IntPtr P_PIP(IntPtr a, int b, IntPtr c);
	delegate IntPtr P_PIPP(IntPtr a, int b, IntPtr c, IntPtr d);
	delegate IntPtr P_IPPI(int a, IntPtr b, IntPtr c, int d);
	delegate IntPtr P_PPPP(IntPtr a, IntPtr b, IntPtr c, IntPtr d);
	delegate IntPtr P_IIIIP(int a, int b, int c, int d, IntPtr e);
	delegate IntPtr P_PPIIII(IntPtr a, IntPtr b, int c, int d, int e, int f);
	delegate IntPtr P_PPIPPI(IntPtr a, IntPtr b, int c, IntPtr d, IntPtr e, int f);
	delegate int I_();
	delegate int I_P(IntPtr a);
	delegate int I_PP(IntPtr a, IntPtr b);
	delegate int I_PI(IntPtr a, int b);
	delegate int I_IP(int a, IntPtr b);
	delegate int I_PPP(IntPtr a, IntPtr b, IntPtr c);
	delegate int I_PPI(IntPtr a, IntPtr b, int c);
	delegate int I_PII(IntPtr a, int b, int c);
	delegate int I_PIII(IntPtr a, int b, int c, int d);
	delegate int I_PIIP(IntPtr a, int b, int c, IntPtr d);
	delegate int I_PIPP(IntPtr a, int b, IntPtr c, IntPtr d);
	delegate int I_PPIP(IntPtr a, IntPtr b, int c, IntPtr d);
	delegate int I_PPPI(IntPtr a, IntPtr b, IntPtr c, int d);
	delegate int I_PIIII(IntPtr a, int b, int c, int d, int e);
	delegate int I_PIIPI(IntPtr a, int b, int c, IntPtr d, int e);
	delegate int I_PPIPI(IntPtr a, IntPtr b, int c, IntPtr d, int e);
	delegate int I_PIIIP(IntPtr a, int b, int c, int d, IntPtr e);
	delegate int I_PIIIPI(IntPtr a, int b, int c, int d, IntPtr e, int f);
	delegate int I_PIPIPI(IntPtr a, int b, IntPtr c, int d, IntPtr e, int f);
	delegate int I_PPIIPP(IntPtr a, IntPtr b, int c, int d, IntPtr e, IntPtr f);
	delegate int I_PPIIIP(IntPtr a, IntPtr b, int c, int d, int e, IntPtr f);
	delegate int I_PIPIII(IntPtr a, int b, IntPtr c, int d, int e, int f);
	delegate int I_PPIIIPP(IntPtr a, IntPtr b, int c, int d, int e, IntPtr f, IntPtr g);
	delegate int I_PPIIPIIIP(IntPtr a, IntPtr b, int c, int d, IntPtr e, int f, int g, int h, IntPtr i);
	delegate int I_PIIIIPIII(IntPtr a, int b, int c, int d, int e, IntPtr f, int g, int h, int i);
	delegate int I_PPPIIIIPII(IntPtr a, IntPtr b, IntPtr c, int d, int e, int f, int g, IntPtr h, int i, int j);
	delegate int I_PIIIIPIIIII(IntPtr a, int b, int c, int d, int e, IntPtr f, int g, int h, int i, int j, int k);
	delegate short S_I(int a);

	public static class Host
	{
		private delegate void SetMethod(IntPtr name, IntPtr function);

		/// <summary>Keeps every delegate handed to native code alive.</summary>
		private static readonly List<Delegate> Installed = new List<Delegate>();

		public static void Install(IntPtr setter)
		{
			SetMethod set = (SetMethod)Marshal.GetDelegateForFunctionPointer(setter, typeof(SetMethod));
			foreach (Delegate d in User.Entries().Concat(Gdi.Entries()).Concat(Theme.Entries()))
			{
				Installed.Add(d);
				IntPtr name = Marshal.StringToHGlobalAnsi(d.Method.Name);
				set(name, Marshal.GetFunctionPointerForDelegate(d));
				Marshal.FreeHGlobal(name);
			}
		}

		// --- handle table shared by every kind of object (HDC values are graphics pointers) ---

		private static readonly Dictionary<IntPtr, object> Objects = new Dictionary<IntPtr, object>();
		private static long NextHandle = 0x10000;

		// the library's finalizers release objects from the finalizer thread
		public static IntPtr Add(object value)
		{
			lock (Objects)
			{
				IntPtr handle = new IntPtr(NextHandle += 8);
				Objects[handle] = value;
				return handle;
			}
		}

		public static void Put(IntPtr handle, object value) { lock (Objects) Objects[handle] = value; }

		public static T Get<T>(IntPtr handle) where T : class
		{
			object value;
			lock (Objects) return Objects.TryGetValue(handle, out value) ? value as T : null;
		}

		public static bool Remove(IntPtr handle) { lock (Objects) return Objects.Remove(handle); }

		// --- marshalling helpers ---

		public static System.Drawing.Rectangle ReadRect(IntPtr p)
		{
			return System.Drawing.Rectangle.FromLTRB(Marshal.ReadInt32(p), Marshal.ReadInt32(p, 4), Marshal.ReadInt32(p, 8), Marshal.ReadInt32(p, 12));
		}

		public static void WriteRect(IntPtr p, System.Drawing.Rectangle r)
		{
			Marshal.WriteInt32(p, r.Left); Marshal.WriteInt32(p, 4, r.Top);
			Marshal.WriteInt32(p, 8, r.Right); Marshal.WriteInt32(p, 12, r.Bottom);
		}

		/// <summary>Strings of Auto and Ansi imports arrive as UTF-8 on Mono.</summary>
		public static string Utf8(IntPtr p, int count)
		{
			if (p == IntPtr.Zero) return null;
			int length = 0;
			while (Marshal.ReadByte(p, length) != 0) length++;
			byte[] bytes = new byte[length];
			Marshal.Copy(p, bytes, 0, length);
			string s = Encoding.UTF8.GetString(bytes);
			return count >= 0 && count < s.Length ? s.Substring(0, count) : s;
		}

		public static string Utf16(IntPtr p, int count)
		{
			if (p == IntPtr.Zero) return null;
			return count >= 0 ? Marshal.PtrToStringUni(p, count) : Marshal.PtrToStringUni(p);
		}
	}
}
