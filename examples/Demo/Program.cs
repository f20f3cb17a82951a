/*
 * Starts a visual style context before any form exists, shows one demo form, and disposes the
 * context when the application exits. DemoForm builds its controls by hand, nesting children in
 * their parents and adding the top-level ones between SuspendLayout and ResumeLayout. It also
 * passes one text box to a VisualStyleProvider. ThemedView paints a button and a progress bar
 * itself through ThemePaint, giving each call the control, a theme class, part, state and
 * rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Skybound.VisualStyles;

namespace Demo
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			// The context comes before any form, and lives until the application exits.
			VisualStyleContext context = VisualStyleContext.Create();
			// The anonymous method captures the local context, so the context stays referenced
			// until ApplicationExit fires, and Dispose then runs once at the very end.
			Application.ApplicationExit += delegate { context.Dispose(); };
			// Application.Run does not return until the message loop ends, which is why the exit
			// handler has to be attached before this call.
			Application.Run(new DemoForm());
		}
	}

	/// <summary>A form built in code, as the designer builds it.</summary>
	class DemoForm : Form
	{
		public DemoForm()
		{
			VisualStyleProvider provider = new VisualStyleProvider();
			TabControl tabs = new TabControl();
			TabPage pageControls = new TabPage("Controls");
			TabPage pagePainting = new TabPage("Painting");
			GroupBox settings = new GroupBox();
			Label label = new Label();
			TextBox name = new TextBox();
			NumericUpDown count = new NumericUpDown();
			TrackBar level = new TrackBar();
			GroupBox blank = new GroupBox();
			Panel panel = new Panel();
			ThemedView view = new ThemedView();
			TabControl bottomTabs = new TabControl();
			ToolBar toolBar = new ToolBar();
			VisualStyleLinkLabel link = new VisualStyleLinkLabel();
			TextBox plain = new TextBox();

			// Layout is held off while many properties and children change; ResumeLayout(false) at
			// the end lets it resume without forcing a layout pass at that moment.
			SuspendLayout();

			toolBar.Buttons.Add("Open");
			toolBar.Buttons.Add("Save");
			toolBar.TextAlign = ToolBarTextAlign.Right;

			tabs.Location = new Point(8, 36);
			tabs.Size = new Size(360, 250);
			tabs.TabPages.Add(pageControls);
			tabs.TabPages.Add(pagePainting);

			settings.Text = "Settings";
			settings.Location = new Point(8, 8);
			settings.Size = new Size(336, 150);
			label.Text = "Name:";
			label.Location = new Point(10, 24);
			label.AutoSize = true;
			name.Location = new Point(80, 20);
			name.Size = new Size(150, 20);
			name.BorderStyle = BorderStyle.Fixed3D;
			name.Text = "themed edge";
			count.Location = new Point(240, 20);
			count.Size = new Size(80, 20);
			level.Location = new Point(10, 60);
			level.Size = new Size(310, 45);
			level.TickStyle = TickStyle.Both;
			level.Value = 4;
			settings.Controls.AddRange(new Control[] { label, name, count, level });

			// The empty caption is what sets this box apart from settings, which has one.
			blank.Text = "";
			blank.Location = new Point(8, 164);
			blank.Size = new Size(336, 50);

			pageControls.Controls.AddRange(new Control[] { settings, blank });

			panel.Location = new Point(8, 8);
			panel.Size = new Size(336, 200);
			view.Location = new Point(8, 8);
			view.Size = new Size(320, 184);
			panel.Controls.Add(view);
			pagePainting.Controls.Add(panel);

			// This control matches tabs except that its tab strip runs along the bottom edge.
			bottomTabs.Alignment = TabAlignment.Bottom;
			bottomTabs.Location = new Point(376, 36);
			bottomTabs.Size = new Size(200, 120);
			bottomTabs.TabPages.Add(new TabPage("One"));
			bottomTabs.TabPages.Add(new TabPage("Two"));

			link.Text = "A visual style link label";
			link.Location = new Point(376, 170);
			link.AutoSize = true;

			plain.Text = "left to Mono";
			plain.Location = new Point(376, 200);
			plain.Size = new Size(150, 20);
			// This text box is the only control handed to the provider, and it is passed with
			// false; in every other respect it is set up like name.
			provider.SetVisualStyleSupport(plain, false);

			Text = "Visual styles";
			ClientSize = new Size(590, 300);
			Controls.AddRange(new Control[] { toolBar, tabs, bottomTabs, link, plain });
			ResumeLayout(false);
		}
	}

	/// <summary>A user control that paints itself with the public ThemePaint calls.</summary>
	class ThemedView : UserControl
	{
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The background is drawn first so that every later Draw paints over it.
			ThemePaint.DrawBackground(e.Graphics, this, ClientRectangle);

			Rectangle button = new Rectangle(10, 10, 120, 30);
			ThemePaint.Draw(e.Graphics, this, ThemeClasses.Button, ThemeParts.ButtonPushButton, 1, button, e.ClipRectangle);
			// This call takes the same class, part, state and rectangle as the Draw above, so the
			// caption lands inside the frame just drawn; the colour lookup below uses the same
			// four values.
			Rectangle content = ThemePaint.AdjustContentRectangle(this, ThemeClasses.Button, ThemeParts.ButtonPushButton, 1, button);
			using (Brush text = new SolidBrush(ThemePaint.GetForeColor(this, ThemeClasses.Button, ThemeParts.ButtonPushButton, 1)))
				e.Graphics.DrawString("Drawn button", Font, text, content);

			// The chunk sits 2 pixels inside the bar on every side: (12, 62) is (10, 60) plus 2,
			// and its height of 14 is 18 minus 4. Its width fills 100 of the 196 inner pixels.
			ThemePaint.Draw(e.Graphics, this, ThemeClasses.Progress, ThemeParts.ProgressBar, 0, new Rectangle(10, 60, 200, 18), e.ClipRectangle);
			ThemePaint.Draw(e.Graphics, this, ThemeClasses.Progress, ThemeParts.ProgressChunk, 0, new Rectangle(12, 62, 100, 14), e.ClipRectangle);
		}
	}
}
