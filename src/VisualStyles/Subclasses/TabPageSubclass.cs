/*
 * Subclasses a TabPage so it paints as a transparent container over its parent TabControl. On
 * runtime 2.0 and later, the static constructor looks up the UseVisualStyleBackColor setter by
 * reflection, and each instance invokes it with true. The cached TabControl is refreshed whenever
 * the parent changes. Custom painting is supported only for tabs with normal appearance.
 */
using System;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using Skybound.Windows.InteropServices;


namespace Skybound.VisualStyles.Subclasses
{
	internal sealed class TabPageSubclass : TransparentContainerSubclass
	{
		TabControl TabControl;

		public TabPageSubclass(TabPage page)
			: base(page)
		{
			TabControl = Parent as TabControl;

			// .NET 2.0: Make sure UseVisualStyleBackColor is true to avoid painting the BackColor again.
			if (set_UseVisualStyleBackColor != null)
				set_UseVisualStyleBackColor.Invoke(page, UseVisualStyleBackColorParameters);
		}

		static TabPageSubclass()
		{
			UseVisualStyleBackColorParameters = new object[] { true };
			// On earlier runtimes the setter stays null, so the constructor skips the call.
			if (Environment.Version.Major >= 2)
				set_UseVisualStyleBackColor = typeof(TabPage).GetProperty("UseVisualStyleBackColor").GetSetMethod();
		}

		protected override void OnParentChanged()
		{
			TabControl = Parent as TabControl;
		}

		protected override bool SupportPaintControl
		{
			get { return TabControl.Appearance == TabAppearance.Normal; }
		}

		protected override bool ProcessMessage(ref Message m)
		{
			switch (m.Msg)
			{
				case Msgs.WM_WINDOWPOSCHANGING:
					Control.Invalidate();	// Fixes the painting artifact that appears when moving the TabControl
					break;
			}

			return base.ProcessMessage(ref m);
		}

		static MethodInfo set_UseVisualStyleBackColor;
		static object[] UseVisualStyleBackColorParameters;
	}
}
