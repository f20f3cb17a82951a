namespace Skybound.VisualStyles
{
	/// <summary>
	/// States of the button class's check box part.
	/// </summary>
	internal enum ThemeStates
	{
		ButtonCheckBoxUncheckedNormal = 1,
		ButtonCheckBoxUncheckedDisabled = 4,
		ButtonCheckBoxCheckedNormal = 5,
		ButtonCheckBoxCheckedDisabled = 8,
		ButtonCheckBoxMixedNormal = 9,
		ButtonCheckBoxMixedDisabled = 12
	}
}
