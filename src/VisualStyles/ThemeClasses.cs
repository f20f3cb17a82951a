/*
 * Holds the class names passed to the theme drawing and measuring calls, such as Button for group
 * boxes and Trackbar for track bars. The names are plain strings in static readonly fields, and
 * the private constructor prevents instances.
 */
using System;

namespace Skybound.VisualStyles
{
	/// <summary>
	/// Contains the names of windows defined by the VisualStyle API.
	/// </summary>
	public sealed class ThemeClasses
	{
		#region Constructors

		private ThemeClasses()
		{
		}

		#endregion

		#region Fields

		public static readonly string Window		= "Window";
		public static readonly string Button		= "Button";
		public static readonly string Rebar			= "Rebar";
		public static readonly string Toolbar		= "Toolbar";
		public static readonly string Status		= "Status";
		public static readonly string Menu			= "Menu";
		public static readonly string ListView		= "ListView";
		public static readonly string Header		= "Header";
		public static readonly string Progress		= "Progress";
		public static readonly string Tab			= "Tab";
		public static readonly string Trackbar		= "Trackbar";
		public static readonly string Tooltip		= "Tooltip";
		public static readonly string Treeview		= "Treeview";
		public static readonly string Spin			= "Spin";
		public static readonly string Page			= "Page";
		public static readonly string Scrollbar		= "Scrollbar";
		public static readonly string Edit			= "Edit";
		public static readonly string ComboBox		= "ComboBox";
		public static readonly string Clock			= "Clock";
		public static readonly string TrayNotify	= "TrayNotify";
		public static readonly string TaskBar		= "TaskBar";
		public static readonly string TaskBand		= "TaskBand";
		public static readonly string StartPanel	= "StartPanel";
		public static readonly string ExplorerBar 	= "ExplorerBar";
		public static readonly string MenuBand		= "MenuBand";
		/// <summary>
		/// Used with part 0 and state 0 when label text is drawn through ControlRenderer.DrawText.
		/// </summary>
		public static readonly string Globals		= "Globals";

		#endregion
	}
}
