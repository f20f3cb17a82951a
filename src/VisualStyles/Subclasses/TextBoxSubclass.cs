using System.Windows.Forms;


namespace Skybound.VisualStyles.Subclasses
{
	/// <summary>
	/// Subclass for text boxes; ControlSubclass paints the themed client edge.
	/// </summary>
	internal sealed class TextBoxSubclass : ControlSubclass
	{

		public TextBoxSubclass(TextBox textBox) : base(textBox)
		{
		}

	}

}
