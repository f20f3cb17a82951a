using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Skybound.Windows.Graphics;


namespace Skybound.VisualStyles.Subclasses
{

	// Ordinarily LinkLabels paint using GDI+ FromDC.  Unfortunately FromDC doesn't support rendering with parent buffering, so draw the control manually.

	internal sealed class LinkLabelSubclass : ControlSubclass
	{
		public LinkLabelSubclass(LinkLabel linkLabel)
			: base(linkLabel)
		{
		}

		#region - Properties and Methods -

		protected override bool SupportPaintControl
		{
			get { return true; }
		}

		protected override void PaintControl(DeviceContext dc, PaintControlFlags flags, Rectangle bounds, Rectangle clipBounds)
		{
			// Shifts the origin so the control paints at 0,0; restored from oldOrigin once
			// painting ends.
			Point oldOrigin = dc.OffsetOrigin(-bounds.X, -bounds.Y);

			using (Graphics g = Graphics.FromHdc(dc.Handle))
			{
				// The clip rectangle is moved by the same amount to stay in the shifted
				// coordinates.
				clipBounds.Offset(-bounds.X, -bounds.Y);

				// Transparent controls skip their own background so the parent's buffered image
				// shows through.
				if (!IsTransparent(Control))
				{
					// Paint background
					InvokePaintBackground(Control, g, clipBounds);
				}

				// HACK: Remove the parent's background image, otherwise it will be painted on the LinkLabel in odd ways.
				Image oldBackgroundImage = GetControlProperty(Parent, "PropBackgroundImage") as Image;
				// The parent's image is swapped for a blank bitmap only while the LinkLabel
				// paints, then put back.
				SetControlProperty(Parent, "PropBackgroundImage", NullImage);

				// HACK: Force a transparent background on the inner control.
				object oldBackColor = GetControlProperty(Control, "PropBackColor");
				// The stored back color may be absent; the original is restored only when one was
				// stored.
				Color backColorValue = (oldBackColor == null) ? Color.Empty : (Color) oldBackColor;
				SetControlProperty(Control, "PropBackColor", Color.Transparent);

				// Paint the control
				InvokePaint(Control, g, clipBounds);

				// Restore the background color and background image
				if (oldBackColor != null)
				{
					SetControlProperty(Control, "PropBackColor", backColorValue);
				}
				SetControlProperty(Control.Parent, "PropBackgroundImage", oldBackgroundImage);
			}

			dc.Origin = oldOrigin;
		}
		
		#endregion

		#region HACK: Reflection code for LinkLabel


		// This code is fragile: a reference may be invalidated by changes in future versions of .NET framework.
		// But these hacks will probably only have to work once: For the lifetime of LinkLabel.


		private object GetControlProperty(Control control, string propertyName)
		{
			// Get the "Properties" property of the control.
			PropertyInfo piProperties = typeof(Control).GetProperty("Properties", BindingFlags.Instance | BindingFlags.NonPublic);

			// Without the non-public Properties member this returns null and the hacks do nothing.
			if (piProperties != null)
			{
				// The value of the control's "Properties" property
				object properties = piProperties.GetValue(control, null);
				// A MethodInfo to get a specific value from the control's "Properties" structure.
				MethodInfo miGetObject = properties.GetType().GetMethod("GetObject", new Type[] { typeof(int) });
				if (miGetObject != null)
					return miGetObject.Invoke(properties, new object[] { GetPropertyField(propertyName) });
			}

			return null;
		}

		private void SetControlProperty(Control control, string propertyName, object value)
		{
			// Get the "Properties" property of the control.
			PropertyInfo piProperties = typeof(Control).GetProperty("Properties", BindingFlags.Instance | BindingFlags.NonPublic);

			if (piProperties != null)
			{
				// The value of the control's "Properties" property
				object properties = piProperties.GetValue(control, null);
				// A MethodInfo to set a specific value from the control's "Properties" structure.
				MethodInfo miSetObject = properties.GetType().GetMethod("SetObject");
				if (miSetObject != null)
					miSetObject.Invoke(properties, new object[] { GetPropertyField(propertyName), value });
			}
		}

		/// <summary>
		/// Shared by all instances and never disposed.
		/// </summary>
		private static readonly Image NullImage = new Bitmap(16, 16);	// Used to prevent the parent backgrounds from showing through the LinkLabel

		/// <summary>
		/// Turns a property name into its static key field on Control, caching the value per name.
		/// </summary>
		private static object GetPropertyField(string name)
		{
			if (!PropertyFields.Contains(name))
			{
				// MONO doesn't support PropPosX fields.
				FieldInfo fiInfo = typeof(Control).GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
				// A missing field gets a placeholder object cached, so the reflection lookup runs
				// only once per name.
				if (fiInfo != null)
					PropertyFields[name] = fiInfo.GetValue(null);
				else
					PropertyFields[name] = new object();
			}

			return PropertyFields[name];
		}

		private static readonly Hashtable PropertyFields = new Hashtable();

		#endregion

	}
}
