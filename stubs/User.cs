// Stand-in for the Windows API on Mono: not part of the library. user32 over Mono's controls:
// window queries, messages, painting onto the windows, and the WH_CALLWNDPROC hook.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WindowsStandIn
{
	static class User
	{
		private static readonly Type XplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
		private static readonly Type Msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
		private const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		private static readonly MethodInfo XplatSend = XplatUI.GetMethod("SendMessage", Any, null, new[] { typeof(IntPtr), Msg, typeof(IntPtr), typeof(IntPtr) }, null);

		public static IEnumerable<Delegate> Entries()
		{
			return new Delegate[]
			{
				new P_P(GetWindowDC), new P_P(GetDC), new I_PP(ReleaseDC), new I_PPI(GetUpdateRect), new I_PPI(GetUpdateRgn),
				new P_PIPP(SendMessage), new I_PIII(PostMessageA), new I_PP(BeginPaint), new I_PP(EndPaint), new S_I(GetAsyncKeyState),
				new P_P(GetParent), new I_PP(ScreenToClient), new I_PP(ClientToScreen), new I_PPIPI(DrawText), new I_PP(GetWindowRect),
				new I_PP(GetClientRect), new I_PP(DrawFocusRect), new I_PII(SetWindowLong), new I_PI(GetWindowLong), new I_PPP(Gdi.FillRect),
				new P_IPPI(SetWindowsHookEx), new I_P(UnhookWindowsHookEx), new I_PIPP(CallNextHookEx), new I_PPI(GetClassName),
				new P_PP(LoadBitmap), new P_PPIIII(LoadImage), new P_PII(ChildWindowFromPoint),
			};
		}

		/// <summary>Delivers a message through Mono's window procedures, so subclasses see it.</summary>
		public static IntPtr Send(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			return (IntPtr)XplatSend.Invoke(null, new object[] { hwnd, Enum.ToObject(Msg, msg), wParam, lParam });
		}

		// --- windows ---

		static int GetClientRect(IntPtr hwnd, IntPtr rect)
		{
			Control c = Control.FromHandle(hwnd);
			Host.WriteRect(rect, c == null ? Rectangle.Empty : new Rectangle(Point.Empty, c.ClientSize));
			return c == null ? 0 : 1;
		}

		static int GetWindowRect(IntPtr hwnd, IntPtr rect)
		{
			Control c = Control.FromHandle(hwnd);
			Host.WriteRect(rect, c == null ? Rectangle.Empty : c.Parent == null ? c.Bounds : c.Parent.RectangleToScreen(c.Bounds));
			return c == null ? 0 : 1;
		}

		static int ClientToScreen(IntPtr hwnd, IntPtr point) { return MapPoint(hwnd, point, true); }
		static int ScreenToClient(IntPtr hwnd, IntPtr point) { return MapPoint(hwnd, point, false); }

		private static int MapPoint(IntPtr hwnd, IntPtr point, bool toScreen)
		{
			Control c = Control.FromHandle(hwnd);
			if (c == null) return 0;
			Point p = new Point(Marshal.ReadInt32(point), Marshal.ReadInt32(point, 4));
			p = toScreen ? c.PointToScreen(p) : c.PointToClient(p);
			Marshal.WriteInt32(point, p.X); Marshal.WriteInt32(point, 4, p.Y);
			return 1;
		}

		static IntPtr GetParent(IntPtr hwnd)
		{
			Control c = Control.FromHandle(hwnd);
			return c == null || c.Parent == null ? IntPtr.Zero : c.Parent.Handle;
		}

		static IntPtr ChildWindowFromPoint(IntPtr hwnd, int x, int y)
		{
			Control c = Control.FromHandle(hwnd);
			if (c == null || !c.ClientRectangle.Contains(x, y)) return IntPtr.Zero;
			Control child = c.GetChildAtPoint(new Point(x, y));
			return child != null ? child.Handle : hwnd;
		}

		static int GetWindowLong(IntPtr hwnd, int index)
		{
			Control c = Control.FromHandle(hwnd);
			if (c == null) return 0;
			CreateParams cp = (CreateParams)typeof(Control).GetProperty("CreateParams", Any).GetValue(c, null);
			// Only GWL_STYLE and GWL_EXSTYLE are answered, read from CreateParams with WS_DISABLED
			// taken from Enabled, and other indices give 0, unlike user32.
			if (index == -16) return cp.Style | (c.Enabled ? 0 : 0x08000000);
			if (index == -20) return cp.ExStyle;
			return 0;
		}

		/// <summary>
		/// Changes nothing and returns 0, where user32 stores the value and returns the previous
		/// one.
		/// </summary>
		static int SetWindowLong(IntPtr hwnd, int index, int value) { return 0; }

		static int GetClassName(IntPtr hwnd, IntPtr buffer, int size)
		{
			Control c = Control.FromHandle(hwnd);
			if (c == null || size <= 0) return 0;
			string name = c is TextBoxBase ? "Edit" : c is ButtonBase || c is GroupBox ? "Button" : c is Label ? "Static" :
				c is ListBox ? "ListBox" : c is ComboBox ? "ComboBox" : c is TabControl ? "SysTabControl32" :
				c is TrackBar ? "msctls_trackbar32" : c is ToolBar ? "ToolbarWindow32" : "WindowsForms10.Window";
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(name);
			int n = Math.Min(bytes.Length, size - 1);
			for (int i = 0; i < size; i++) Marshal.WriteByte(buffer, i, i < n ? bytes[i] : (byte)0);
			return n;
		}

		static short GetAsyncKeyState(int key)
		{
			// Only the left mouse button is reported, and the low bit for a press since the last
			// call is never set. Every other key reads as up, unlike user32.
			bool down = key == (int)Keys.LButton && (Control.MouseButtons & MouseButtons.Left) != 0;
			return down ? unchecked((short)0x8000) : (short)0;
		}

		/// <summary>
		/// Always gives null, unlike user32, which loads the named bitmap resource.
		/// </summary>
		static IntPtr LoadBitmap(IntPtr instance, IntPtr name) { return IntPtr.Zero; }
		static IntPtr LoadImage(IntPtr instance, IntPtr name, int type, int cx, int cy, int load) { return Theme.LoadImage(instance, name, type, load); }

		// --- messages ---

		static IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			TrackBar bar = Control.FromHandle(hwnd) as TrackBar;
			if (bar != null && msg >= 1039 && msg <= 1050)
			{
				int answer;
				if (TrackBarMessage(bar, msg, wParam.ToInt32(), lParam, out answer)) return new IntPtr(answer);
			}
			return Send(hwnd, msg, wParam, lParam);
		}

		static int PostMessageA(IntPtr hwnd, int msg, int wParam, int lParam)
		{
			Control c = Control.FromHandle(hwnd);
			if (c == null) return 0;
			c.BeginInvoke(new MethodInvoker(delegate { Send(hwnd, msg, new IntPtr(wParam), new IntPtr(lParam)); }));
			return 1;
		}

		/// <summary>
		/// The trackbar's channel, thumb and ticks, laid out as the common control lays them out:
		/// the channel inset 8 pixels along the bar, an 11-pixel thumb at the value's position.
		/// </summary>
		private static bool TrackBarMessage(TrackBar bar, int msg, int index, IntPtr lParam, out int answer)
		{
			answer = 0;
			bool horizontal = bar.Orientation == Orientation.Horizontal;
			int along = horizontal ? bar.ClientSize.Width : bar.ClientSize.Height;
			int across = horizontal ? bar.ClientSize.Height : bar.ClientSize.Width;
			int range = Math.Max(bar.Maximum - bar.Minimum, 1);
			int thumbLength = 11, thumbThickness = Math.Max(Math.Min(21, across - 16), 8);
			int thumbTop = (across - thumbThickness) / 2;
			int usable = along - 16 - thumbLength;
			Rectangle channel = new Rectangle(8, thumbTop + thumbThickness / 2 - 2, along - 16, 4);
			Rectangle thumb = new Rectangle(8 + (bar.Value - bar.Minimum) * usable / range, thumbTop, thumbLength, thumbThickness);
			int frequency = Math.Max(bar.TickFrequency, 1);
			switch (msg)
			{
				case 1040:	// TBM_GETNUMTICS
					answer = bar.TickStyle == TickStyle.None ? 0 : (range + frequency - 1) / frequency + 1;	// a tick every frequency step short of the end, and both ends
					return true;
				case 1039:	// TBM_GETTICPOS
					int value = (index + 1) * frequency;
					answer = index < 0 || value >= range ? -1 : 8 + thumbLength / 2 + value * usable / range;
					return true;
				case 1049:	// TBM_GETTHUMBRECT
				case 1050:	// TBM_GETCHANNELRECT
					// the channel comes in the horizontal layout whatever the orientation, the thumb in client coordinates
					Rectangle r = msg == 1049 ? thumb : channel;
					Host.WriteRect(lParam, horizontal || msg == 1050 ? r : new Rectangle(r.Y, r.X, r.Height, r.Width));
					return true;
			}
			return false;
		}

		// --- painting ---

		static int BeginPaint(IntPtr hwnd, IntPtr paint)
		{
			Dc dc = WindowDc(hwnd, false);
			if (dc == null) return 0;
			Marshal.WriteIntPtr(paint, dc.Hdc);
			Marshal.WriteInt32(paint, IntPtr.Size, 0);
			// The paint rectangle is always the whole client area, not the update region that
			// user32 would give.
			Host.WriteRect(paint + IntPtr.Size + 4, new Rectangle(Point.Empty, dc.Window.ClientSize));
			return dc.Hdc.ToInt32();
		}

		static int EndPaint(IntPtr hwnd, IntPtr paint)
		{
			return ReleaseDC(hwnd, Marshal.ReadIntPtr(paint));
		}

		static IntPtr GetDC(IntPtr hwnd)
		{
			// A null window gives a DC tied to no window, not the screen DC that user32 returns.
			if (hwnd == IntPtr.Zero) return Host.Add(new Dc { Template = true });
			Dc dc = WindowDc(hwnd, false);
			return dc == null ? IntPtr.Zero : dc.Hdc;
		}

		static IntPtr GetWindowDC(IntPtr hwnd)
		{
			Dc dc = WindowDc(hwnd, true);
			return dc == null ? IntPtr.Zero : dc.Hdc;
		}

		/// <summary>A DC over a surface of the window's size, put on the window when it is released.</summary>
		private static Dc WindowDc(IntPtr hwnd, bool nonClient)
		{
			// Drawing lands on an off-screen surface prefilled with Gdi.Key and reaches the window
			// only in ReleaseDC, whereas user32 draws straight onto the window.
			Control c = Control.FromHandle(hwnd);
			if (c == null) return null;
			Size size = nonClient ? c.Size : c.ClientSize;
			Dc dc = Gdi.NewDrawingDc(size.Width, size.Height);
			Bmp surface = new Bmp(size.Width, size.Height, 32);
			surface.Fill(Gdi.Key);
			dc.HBitmap = dc.DefaultBitmap = Host.Add(surface);
			dc.Window = c;
			dc.NonClient = nonClient;
			Gdi.Load(dc);
			return dc;
		}

		static int ReleaseDC(IntPtr hwnd, IntPtr hdc)
		{
			Dc dc = Host.Get<Dc>(hdc);
			if (dc == null) return 0;
			if (dc.Window != null)
			{
				Gdi.Store(dc);
				Present(dc);
			}
			Gdi.Free(dc);
			return 1;
		}

		/// <summary>Puts the painted pixels of a window surface on the window; unpainted ones stay.</summary>
		private static unsafe void Present(Dc dc)
		{
			Bmp b = dc.Bitmap;
			if (!dc.Window.IsHandleCreated || dc.Window.IsDisposed) return;
			using (Bitmap image = new Bitmap(b.W, b.H, PixelFormat.Format32bppArgb))
			{
				BitmapData data = image.LockBits(new Rectangle(0, 0, b.W, b.H), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				int* from = (int*)b.Bits, to = (int*)data.Scan0;
				for (int i = 0; i < b.W * b.H; i++) to[i] = (from[i] & 0xFFFFFF) == Gdi.Key ? 0 : from[i] | unchecked((int)0xFF000000);
				image.UnlockBits(data);
				if (dc.NonClient)
				{
					Message m = Message.Create(dc.Window.Handle, 0x85, IntPtr.Zero, IntPtr.Zero);
					object[] args = { m, dc.Window.Handle, false };
					PaintEventArgs e = (PaintEventArgs)XplatUI.GetMethod("PaintEventStart", Any).Invoke(null, args);
					e.Graphics.DrawImageUnscaled(image, 0, 0);
					XplatUI.GetMethod("PaintEventEnd", Any).Invoke(null, new object[] { args[0], dc.Window.Handle, false, e });
				}
				else
				{
					using (Graphics g = dc.Window.CreateGraphics())
						g.DrawImageUnscaled(image, 0, 0);
				}
			}
		}

		static int GetUpdateRect(IntPtr hwnd, IntPtr rect, int erase)
		{
			Control c = Control.FromHandle(hwnd);
			if (c == null) return 0;
			// Always reports the whole client area and ignores erase, whereas user32 gives the
			// real update region and returns 0 when it is empty.
			if (rect != IntPtr.Zero) Host.WriteRect(rect, c.ClientRectangle);
			return 1;
		}

		static int GetUpdateRgn(IntPtr hwnd, IntPtr h, int erase)
		{
			Control c = Control.FromHandle(hwnd);
			Rgn rgn = Host.Get<Rgn>(h);
			if (c == null || rgn == null) return 0;
			rgn.Region = new Region(c.ClientRectangle);
			return 2;
		}

		static int DrawFocusRect(IntPtr hdc, IntPtr rect)
		{
			Dc dc = Gdi.DcOf(hdc);
			Graphics g = dc == null ? null : Gdi.Begin(dc);
			if (g == null) return 0;
			Rectangle r = Host.ReadRect(rect);
			// Draws a plain focus rectangle. user32 draws it with XOR, so there a second call
			// erases it, which this does not do.
			ControlPaint.DrawFocusRectangle(g, r);
			Gdi.End(dc, g);
			return 1;
		}

		static int DrawText(IntPtr hdc, IntPtr text, int count, IntPtr rect, int format)
		{
			Dc dc = Gdi.DcOf(hdc);
			return dc == null ? 0 : Gdi.DrawText(hdc, Host.Utf8(text, count), rect, format, ColorTranslator.FromWin32(dc.TextColor));
		}

		// --- the WH_CALLWNDPROC hook: Mono has none, so WM_CREATE is delivered for each new window ---

		private delegate int HookMethod(int code, IntPtr wParam, IntPtr message);

		private class Hook
		{
			public Delegate Method;
			public HashSet<IntPtr> Reported = new HashSet<IntPtr>();
			public EventHandler Idle;
		}

		static IntPtr SetWindowsHookEx(int id, IntPtr function, IntPtr instance, int thread)
		{
			// Only WH_CALLWNDPROC is taken. user32 calls such a hook before every sent message,
			// while this calls it once for each new window handle, on idle, with WM_CREATE and
			// zero parameters.
			if (id != 4) return IntPtr.Zero;
			// Mono hands back the library's own delegate for a pointer that came from one.
			Hook hook = new Hook { Method = Marshal.GetDelegateForFunctionPointer(function, typeof(HookMethod)) };
			hook.Idle = delegate { ReportNewWindows(hook); };
			Application.Idle += hook.Idle;
			return Host.Add(hook);
		}

		static int UnhookWindowsHookEx(IntPtr h)
		{
			Hook hook = Host.Get<Hook>(h);
			if (hook == null) return 0;
			Application.Idle -= hook.Idle;
			Host.Remove(h);
			return 1;
		}

		/// <summary>
		/// Passes the call to no other hook and returns 0, unlike user32.
		/// </summary>
		static int CallNextHookEx(IntPtr h, int code, IntPtr wParam, IntPtr message) { return 0; }

		private static void ReportNewWindows(Hook hook)
		{
			List<Control> controls = new List<Control>();
			foreach (Form form in Application.OpenForms) Collect(form, controls);
			IntPtr cwp = Marshal.AllocHGlobal(IntPtr.Size * 4);
			try
			{
				foreach (Control c in controls)
				{
					if (!c.IsHandleCreated || !hook.Reported.Add(c.Handle)) continue;
					// CWPSTRUCT: lParam, wParam, message, hwnd
					Marshal.WriteIntPtr(cwp, IntPtr.Zero);
					Marshal.WriteIntPtr(cwp, IntPtr.Size, IntPtr.Zero);
					Marshal.WriteInt32(cwp, IntPtr.Size * 2, 1);
					Marshal.WriteIntPtr(cwp, IntPtr.Size * 3, c.Handle);
					if (hook.Method is HookMethod) ((HookMethod)hook.Method)(0, IntPtr.Zero, cwp);
					else
					{
						Type message = hook.Method.Method.GetParameters()[2].ParameterType.GetElementType();
						hook.Method.DynamicInvoke(0, IntPtr.Zero, Marshal.PtrToStructure(cwp, message));
					}
					c.Invalidate();
				}
			}
			finally
			{
				Marshal.FreeHGlobal(cwp);
			}
		}

		private static void Collect(Control control, List<Control> controls)
		{
			controls.Add(control);
			foreach (Control child in control.Controls) Collect(child, controls);
		}
	}
}
