/*
 * Checks how visual styles get attached to controls and switched on and off. A scope from
 * VisualStyleContext.Create counts its activation and undoes it once. The provider extends only
 * controls it can theme and keeps a support flag per control. Each kind of control gets its own
 * subclass when its handle is created, a control switched off beforehand gets no subclass at all,
 * and focus and keyboard cues are read from the control or follow WM_UPDATEUISTATE.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Skybound.VisualStyles;
using Skybound.VisualStyles.Rendering;
using Skybound.VisualStyles.Subclasses;
using Skybound.Windows.InteropServices;
using Xunit;

namespace Skybound.VisualStyles.Tests
{
	public class SubclassingTests
	{
		[Fact]
		public void CreateGivesAWorkingScopeThatDisposeEnds()
		{
			Ui.Run(delegate
			{
				// Activations is static and may already be non-zero, so the test compares against
				// the count read at the start.
				int before = EnterThemeScopeObject.Activations;
				VisualStyleContext context = VisualStyleContext.Create();
				Assert.IsType<EnterThemeScopeObject>(context);
				Assert.Equal(before + 1, EnterThemeScopeObject.Activations);
				// The first Dispose brings the count back down, and the second leaves it
				// unchanged, so a scope is undone only once.
				context.Dispose();
				Assert.Equal(before, EnterThemeScopeObject.Activations);
				context.Dispose();
				Assert.Equal(before, EnterThemeScopeObject.Activations);

				// With styles turned off, the call returns a NullVisualStyleContext instead of an
				// EnterThemeScopeObject.
				Assert.IsType<VisualStyleContext.NullVisualStyleContext>(VisualStyleProvider.EnableVisualStylesInScope(false));
			});
		}

		[Fact]
		public void ProviderExtendsThemeableControlsOnly()
		{
			Ui.Run(delegate
			{
				VisualStyleProvider provider = new VisualStyleProvider();
				IExtenderProvider extender = provider;
				NumericUpDown upDown = new NumericUpDown();

				// CanExtend accepts Button, TabControl and NumericUpDown, refuses LinkLabel,
				// VisualStyleLinkLabel and ListView, and also refuses the up-down's own child
				// controls.
				Assert.True(extender.CanExtend(new Button()));
				Assert.True(extender.CanExtend(new TabControl()));
				Assert.True(extender.CanExtend(upDown));
				Assert.False(extender.CanExtend(new LinkLabel()));
				Assert.False(extender.CanExtend(new VisualStyleLinkLabel()));
				Assert.False(extender.CanExtend(new ListView()));
				foreach (Control inner in upDown.Controls)
					Assert.False(extender.CanExtend(inner));

				Button button = new Button();
				// Support reads false for a button until it is set, then follows each later set.
				Assert.False(provider.GetVisualStyleSupport(button));
				provider.SetVisualStyleSupport(button, true);
				Assert.True(provider.GetVisualStyleSupport(button));
				provider.SetVisualStyleSupport(button, false);
				Assert.False(provider.GetVisualStyleSupport(button));

				LinkLabel link = new LinkLabel();
				// Setting support on a control the provider cannot extend is ignored: the getter
				// stays false and the global filter keeps Default for that control.
				provider.SetVisualStyleSupport(link, true);
				Assert.False(provider.GetVisualStyleSupport(link));
				Assert.Equal(VisualStyleEnhanced.Default, VisualStyleFilter.Global.GetVisualStyleEnhanced(link));
			});
		}

		[Fact]
		public void NewControlsGetTheSubclassOfTheirKind()
		{
			Ui.Run(delegate
			{
				using (Form form = new Form())
				{
					TabControl tabs = new TabControl();
					TabPage page = new TabPage("page");
					tabs.TabPages.Add(page);
					GroupBox group = new GroupBox();
					Panel panel = new Panel();
					UserControl user = new UserControl();
					Splitter splitter = new Splitter();
					TrackBar track = new TrackBar();
					NumericUpDown upDown = new NumericUpDown();
					TextBox text = new TextBox();
					ToolBar toolBar = new ToolBar();
					Button button = new Button();
					form.Controls.AddRange(new Control[] { tabs, group, panel, user, splitter, track, upDown, text, toolBar, button });
					Ui.Show(form);

					// GroupBox, Panel, UserControl and Splitter share
					// TransparentContainerSubclass, TrackBar gets ButtonControlSubclass, and the
					// tab page gets a subclass of its own separate from its TabControl.
					Assert.IsType<TabControlSubclass>(ControlSubclass.GetSubclass(tabs));
					Assert.IsType<TabPageSubclass>(ControlSubclass.GetSubclass(page));
					Assert.IsType<TransparentContainerSubclass>(ControlSubclass.GetSubclass(group));
					Assert.IsType<TransparentContainerSubclass>(ControlSubclass.GetSubclass(panel));
					Assert.IsType<TransparentContainerSubclass>(ControlSubclass.GetSubclass(user));
					Assert.IsType<TransparentContainerSubclass>(ControlSubclass.GetSubclass(splitter));
					Assert.IsType<ButtonControlSubclass>(ControlSubclass.GetSubclass(track));
					Assert.IsType<UpDownBaseSubclass>(ControlSubclass.GetSubclass(upDown));
					Assert.IsType<TextBoxSubclass>(ControlSubclass.GetSubclass(text));
					Assert.IsType<ToolBarSubclass>(ControlSubclass.GetSubclass(toolBar));
					// newer runtimes theme buttons themselves
					Assert.Null(ControlSubclass.GetSubclass(button));

					VisualStyleProvider provider = new VisualStyleProvider();
					// Turning support off after the handle exists keeps the subclass but marks it
					// disabled, and turning support back on clears that flag.
					provider.SetVisualStyleSupport(text, false);
					Assert.True(ControlSubclass.GetSubclass(text).IsThemeDisabled);
					provider.SetVisualStyleSupport(text, true);
					Assert.False(ControlSubclass.GetSubclass(text).IsThemeDisabled);
				}
			});
		}

		[Fact]
		public void ControlSwitchedOffBeforeItsHandleIsNeverThemed()
		{
			Ui.Run(delegate
			{
				using (Form form = new Form())
				{
					TextBox text = new TextBox();
					// Support is switched off before the control is added to a shown form, so when
					// its handle is created no subclass is attached.
					new VisualStyleProvider().SetVisualStyleSupport(text, false);
					form.Controls.Add(text);
					Ui.Show(form);
					Assert.Null(ControlSubclass.GetSubclass(text));
				}
			});
		}

		[Fact]
		public void FocusAndKeyboardCuesAreReadFromTheControl()
		{
			Ui.Run(delegate
			{
				using (Form form = new Form())
				{
					Button button = new Button();
					form.Controls.Add(button);
					Ui.Show(form);
					// ShowFocusCues and ShowKeyboardCues are non-public on Control, so they are
					// read by reflection to compare with what the provider reports.
					bool focus = (bool)typeof(Control).GetProperty("ShowFocusCues", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(button, null);
					bool keyboard = (bool)typeof(Control).GetProperty("ShowKeyboardCues", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(button, null);
					Assert.Equal(focus, VisualStyleProvider.ShouldShowFocusCues(button));
					Assert.Equal(keyboard, VisualStyleProvider.ShouldShowKeyboardCues(button));

					// a subclass follows WM_UPDATEUISTATE: UIS_CLEAR (2) of UISF_HIDEFOCUS (1) shows the
					// focus cues and leaves the keyboard cues as they were
					TabControl tabs = new TabControl();
					form.Controls.Add(tabs);
					Ui.Pump();
					// The new tab control already shows keyboard cues before the message is sent.
					Assert.True(ControlRenderer.ShouldShowKeyboardCues(tabs));
					// The wParam 0x10002 packs the action into its low word (2) and the flags into
					// its high word (1).
					User32.SendMessage(tabs.Handle, Msgs.WM_UPDATEUISTATE, new IntPtr(0x10002), IntPtr.Zero);
					// Afterwards focus cues are shown, and the keyboard cues, which the flags do
					// not name, are still shown.
					Assert.True(ControlRenderer.ShouldShowFocusCues(tabs));
					Assert.True(ControlRenderer.ShouldShowKeyboardCues(tabs));
				}
			});
		}
	}
}
