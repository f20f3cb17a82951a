/*
 * Holds named integer constants that the renderers pass to the theme API and in trackbar messages:
 * a group-box part with two states, four trackbar message ids, the trackbar part ids and five part
 * states.
 */
namespace Skybound.VisualStyles.Rendering
{
	/// <summary>
	/// Theme part and state ids and common control messages used by the renderers.
	/// </summary>
	internal sealed class Winapi
	{
		/// <summary>
		/// The private constructor keeps the class from being instantiated, so only its constants
		/// are ever used.
		/// </summary>
		private Winapi()
		{
		}

		public const int BP_GROUPBOX = 4;
		public const int GBS_NORMAL = 1;
		public const int GBS_DISABLED = 2;

		public const int TBM_GETTICPOS = 1039;
		public const int TBM_GETNUMTICS = 1040;
		public const int TBM_GETTHUMBRECT = 1049;
		public const int TBM_GETCHANNELRECT = 1050;

		public const int TKP_TRACK = 1;
		public const int TKP_TRACKVERT = 2;
		public const int TKP_THUMB = 3;
		public const int TKP_THUMBBOTTOM = 4;
		public const int TKP_THUMBTOP = 5;
		public const int TKP_THUMBVERT = 6;
		public const int TKP_THUMBLEFT = 7;
		public const int TKP_THUMBRIGHT = 8;

		public const int TUS_NORMAL = 1;
		public const int TUS_HOT = 2;
		public const int TUS_PRESSED = 3;
		public const int TUS_FOCUSED = 4;
		public const int TUS_DISABLED = 5;
	}
}
