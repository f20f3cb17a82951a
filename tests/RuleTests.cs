/*
 * Checks small rules that the renderers and subclasses depend on, mostly by direct calls with
 * known inputs. The rules cover how button content alignments map to string alignments and mirror
 * for right-to-left, how an up-down area is split in two, which controls count as transparent or
 * as opaque parents, how the enhancement filter answers per control and by default, how an
 * up-down's disabled theme reaches its inner text box, what regions and device-context clips give
 * back, and that an out-of-range checked-list item only clears its bounds. The only shared state
 * is the filter's static default, which one test changes and then restores.
 */
using System.Drawing;
using System.Windows.Forms;
using Skybound.VisualStyles.Rendering;
using Skybound.VisualStyles.Subclasses;
using Skybound.Windows.Graphics;
using ButtonRenderer = Skybound.VisualStyles.Rendering.ButtonRenderer;
using Xunit;

namespace Skybound.VisualStyles.Tests
{
	public class RuleTests
	{
		[Fact]
		public void ButtonAlignmentHelpersMirrorAndSplit()
		{
			// GetAlignment takes the horizontal part of a ContentAlignment: Left gives Near and
			// Right gives Far, the two swap when the second argument is true, and Center stays
			// Center either way.
			Assert.Equal(StringAlignment.Near, ButtonRenderer.GetAlignment(ContentAlignment.MiddleLeft, false));
			Assert.Equal(StringAlignment.Far, ButtonRenderer.GetAlignment(ContentAlignment.MiddleLeft, true));
			Assert.Equal(StringAlignment.Center, ButtonRenderer.GetAlignment(ContentAlignment.TopCenter, true));
			Assert.Equal(StringAlignment.Far, ButtonRenderer.GetAlignment(ContentAlignment.BottomRight, false));
			Assert.Equal(StringAlignment.Near, ButtonRenderer.GetAlignment(ContentAlignment.BottomRight, true));

			// GetLineAlignment takes only the vertical part, so Top, Middle and Bottom give Near,
			// Center and Far.
			Assert.Equal(StringAlignment.Near, ButtonRenderer.GetLineAlignment(ContentAlignment.TopRight));
			Assert.Equal(StringAlignment.Center, ButtonRenderer.GetLineAlignment(ContentAlignment.MiddleCenter));
			Assert.Equal(StringAlignment.Far, ButtonRenderer.GetLineAlignment(ContentAlignment.BottomLeft));

			// RtlTranslate swaps Left and Right within the same row when the flag is true, leaves
			// centred alignments alone, and returns the input unchanged when the flag is false.
			Assert.Equal(ContentAlignment.MiddleRight, ButtonRenderer.RtlTranslate(ContentAlignment.MiddleLeft, true));
			Assert.Equal(ContentAlignment.TopLeft, ButtonRenderer.RtlTranslate(ContentAlignment.TopRight, true));
			Assert.Equal(ContentAlignment.BottomCenter, ButtonRenderer.RtlTranslate(ContentAlignment.BottomCenter, true));
			Assert.Equal(ContentAlignment.MiddleLeft, ButtonRenderer.RtlTranslate(ContentAlignment.MiddleLeft, false));

			// An odd height shows how the split rounds: 21 / 2 gives a 10-pixel upper button at y
			// 0, and the lower button takes the remaining 11 pixels from y 10.
			Rectangle bounds = new Rectangle(0, 0, 10, 21);
			Assert.Equal(new Rectangle(0, 0, 10, 10), ButtonRenderer.GetUpDownButtonBounds(bounds, false));
			Assert.Equal(new Rectangle(0, 10, 10, 11), ButtonRenderer.GetUpDownButtonBounds(bounds, true));
		}

		[Fact]
		public void TransparencyFollowsKindStateAndBackColor()
		{
			Ui.Run(delegate
			{
				TextBox text = new TextBox();
				// A TextBox starts out opaque; ReadOnly makes it transparent, and an explicit
				// BackColor makes it opaque again.
				Assert.False(ControlSubclass.IsTransparent(text));
				text.ReadOnly = true;
				Assert.True(ControlSubclass.IsTransparent(text));
				text.BackColor = Color.Red;
				Assert.False(ControlSubclass.IsTransparent(text));

				TabControl tabs = new TabControl();
				// A TabControl is both transparent itself and an opaque parent, while a Panel with
				// no colour is transparent but not an opaque parent; giving the Panel a BackColor
				// reverses both answers.
				Assert.True(ControlSubclass.IsTransparent(tabs));
				Assert.True(ControlSubclass.IsOpaqueParent(tabs));

				Panel panel = new Panel();
				Assert.True(ControlSubclass.IsTransparent(panel));
				Assert.False(ControlSubclass.IsOpaqueParent(panel));
				panel.BackColor = Color.Red;
				Assert.False(ControlSubclass.IsTransparent(panel));
				Assert.True(ControlSubclass.IsOpaqueParent(panel));
			});
		}

		[Fact]
		public void FilterAnswersForDefaultYesAndNo()
		{
			Ui.Run(delegate
			{
				Label byDefault = new Label(), yes = new Label(), no = new Label();
				// Only yes and no get an explicit setting; byDefault stays unset and so follows
				// the filter's default, which starts out true.
				VisualStyleFilter.SetVisualStyleEnhancedInternal(yes, VisualStyleEnhanced.Yes, true);
				VisualStyleFilter.SetVisualStyleEnhancedInternal(no, VisualStyleEnhanced.No, true);

				Assert.True(VisualStyleFilter.IsVisualStyleEnhanced(byDefault));
				Assert.True(VisualStyleFilter.IsVisualStyleEnhanced(yes));
				Assert.False(VisualStyleFilter.IsVisualStyleEnhanced(no));

				Assert.True(VisualStyleFilter.IsVisualStyleTextEnhanced(byDefault));
				Assert.True(VisualStyleFilter.IsVisualStyleTextEnhanced(yes));
				Assert.False(VisualStyleFilter.IsVisualStyleTextEnhanced(no));

				// Changes a static default that other tests also read, so the finally restores it
				// even when an assertion fails; with the default off, only the unset label changes
				// its answer.
				VisualStyleFilter.SetEnhancedDefault(false);
				try
				{
					Assert.False(VisualStyleFilter.IsVisualStyleTextEnhanced(byDefault));
					Assert.True(VisualStyleFilter.IsVisualStyleTextEnhanced(yes));
				}
				finally
				{
					VisualStyleFilter.SetEnhancedDefault(true);
				}
			});
		}

		[Fact]
		public void UpDownPassesItsDisabledStateToItsChildren()
		{
			Ui.Run(delegate
			{
				using (Form form = new Form())
				{
					NumericUpDown upDown = new NumericUpDown();
					form.Controls.Add(upDown);
					Ui.Show(form);
					TextBox inner = null;
					// The up-down's editing box is found as its TextBox child, and it carries a
					// TextBoxSubclass of its own.
					foreach (Control child in upDown.Controls) if (child is TextBox) inner = (TextBox)child;
					ControlSubclass innerSubclass = ControlSubclass.GetSubclass(inner);
					Assert.IsType<TextBoxSubclass>(innerSubclass);

					// Turning IsThemeDisabled on or off on the up-down's subclass passes straight
					// through to the child's subclass.
					ControlSubclass.GetSubclass(upDown).IsThemeDisabled = true;
					Assert.True(innerSubclass.IsThemeDisabled);
					ControlSubclass.GetSubclass(upDown).IsThemeDisabled = false;
					Assert.False(innerSubclass.IsThemeDisabled);
				}
			});
		}

		[Fact]
		public void RegionsAndClipsKeepWhatTheyAreGiven()
		{
			Ui.Run(delegate
			{
				// an exclude rectangle reaching past the main one only takes out the overlap
				using (WindowsRegion region = new WindowsRegion(new Rectangle(0, 0, 10, 10), new Rectangle(5, 5, 10, 10)))
				{
					// With main (0,0)-(10,10) and exclusion (5,5)-(15,15), (1,1) lies in what
					// remains, (6,6) lies in the removed overlap, and (11,11) lies outside the
					// main rectangle, so the exclusion's overhang adds nothing.
					Assert.True(region.IntersectsWith(new Rectangle(1, 1, 2, 2)));
					Assert.False(region.IntersectsWith(new Rectangle(6, 6, 2, 2)));
					Assert.False(region.IntersectsWith(new Rectangle(11, 11, 2, 2)));
				}

				using (WindowsBitmap bitmap = new WindowsBitmap(20, 20))
				using (DeviceContext dc = new DeviceContext(bitmap))
				{
					// A device context made on a fresh bitmap has no clip, and GetClip returns
					// null for it.
					Assert.Null(dc.GetClip());
					// The region set here must come back from GetClip with the same bounds.
					dc.SetClip(new WindowsRegion(new Rectangle(2, 3, 4, 5)));
					using (WindowsRegion clip = dc.GetClip())
						Assert.Equal(new Rectangle(2, 3, 4, 5), clip.Bounds);
				}

				using (WindowsBitmap mono = new WindowsBitmap(8, 8, WindowsBitmapFormat.Format1bpp))
					Assert.Equal(WindowsBitmapFormat.Format1bpp, mono.Format);
			});
		}

		[Fact]
		public void CheckedListItemOutOfRangeOnlyClearsItsBounds()
		{
			Ui.Run(delegate
			{
				// The list holds only item 0, so indexes -1 and 1 are both out of range; the red
				// BackColor shows exactly which pixels get cleared.
				CheckedListBox list = new CheckedListBox { BackColor = Color.Red };
				list.Items.Add("only");
				using (WindowsBitmap bitmap = new WindowsBitmap(40, 20))
				using (DeviceContext dc = new DeviceContext(bitmap))
				using (Bitmap image = new Bitmap(40, 20))
				{
					// Each call must clear only its own 20 x 20 cell to the back colour.
					CheckedListBoxItemRenderer.DrawItem(dc, list, -1, new Rectangle(0, 0, 20, 20), DrawItemState.None);
					CheckedListBoxItemRenderer.DrawItem(dc, list, 1, new Rectangle(20, 0, 20, 20), DrawItemState.None);
					// Copies the GDI bitmap onto the managed image through a DeviceContext over
					// its Graphics, so that GetPixel can read the result.
					using (Graphics g = Graphics.FromImage(image))
					using (DeviceContext target = new DeviceContext(g))
						target.DrawFromDevice(dc, new Rectangle(0, 0, 40, 20), Point.Empty);
					// Compared on full ARGB, unlike AssertPixel, so the centre of each cell must
					// be exactly opaque red.
					Assert.Equal(Color.Red.ToArgb(), image.GetPixel(10, 10).ToArgb());
					Assert.Equal(Color.Red.ToArgb(), image.GetPixel(30, 10).ToArgb());
				}
			});
		}
	}
}
