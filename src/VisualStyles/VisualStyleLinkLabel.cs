using System.ComponentModel;
using System.Windows.Forms;


namespace Skybound.VisualStyles
{
	/// <summary>
	/// Extends the LinkLabel control to use the VisualStyleProvider.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never), ToolboxItem(false)]
	public class VisualStyleLinkLabel : LinkLabel
	{
		/// <summary>
		/// Still a LinkLabel, so CanExtend rejects it like any other LinkLabel.
		/// </summary>
		public VisualStyleLinkLabel()
		{
		}
	}
}
