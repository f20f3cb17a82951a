/*
 * Holds the integer part identifiers used for themed drawing, grouped by component. Each group
 * starts again at 1, so the same number names a different part in every group and only means
 * something when paired with the matching theme class. The checked list box renderer, for example,
 * passes ButtonCheckBox to ThemePaint.Draw together with the button class and a check state. The
 * values are C# constants, so they are copied into calling code when it is compiled. Changing one
 * therefore means rebuilding every assembly that uses it.
 */
namespace Skybound.VisualStyles
{
	/// <summary>
	/// Defines the visual style part identifiers for the different visual style component types.
	/// </summary>
	public sealed class ThemeParts
	{
		/// <summary>
		/// The private constructor keeps the class from being instantiated, since it only serves as
		/// a container for constants.
		/// </summary>
		private ThemeParts()
		{
		}

		/// <summary>
		/// The window caption and frame parts run from 1 to 37 without gaps. The sizing template
		/// entries come after all the plain caption and frame parts rather than beside each one.
		/// </summary>
		public const int WindowCaption = 1;
		public const int WindowSmallCaption = 2;
		public const int WindowMinCaption = 3;
		public const int WindowSmallMinCaption = 4;
		public const int WindowMaxCaption = 5;
		public const int WindowSmallMaxCaption = 6;
		public const int WindowFrameLeft = 7;
		public const int WindowFrameRight = 8;
		public const int WindowFrameBottom = 9;
		public const int WindowSmallFrameLeft = 10;
		public const int WindowSmallFrameRight = 11;
		public const int WindowSmallFrameBottom = 12;
		public const int WindowSysButton = 13;
		public const int WindowMdiSysButton = 14;
		public const int WindowMinButton = 15;
		public const int WindowMdiMinButton = 16;
		public const int WindowMaxButton = 17;
		public const int WindowCloseButton = 18;
		public const int WindowSmallCloseButton = 19;
		public const int WindowMdiCloseButton = 20;
		public const int WindowRestoreButton = 21;
		public const int WindowMdiRestoreButton = 22;
		public const int WindowHelpButton = 23;
		public const int WindowMdiHelpButton = 24;
		public const int WindowHorzScroll = 25;
		public const int WindowHorzThumb = 26;
		public const int WindowVertScroll = 27;
		public const int WindowVertThumb = 28;
		public const int WindowDialog = 29;
		public const int WindowCaptionSizingTemplate = 30;
		public const int WindowSmallCaptionSizingTemplate = 31;
		public const int WindowFrameLeftSizingTemplate = 32;
		public const int WindowSmallFrameLeftSizingTemplate = 33;
		public const int WindowFrameRightSizingTemplate = 34;
		public const int WindowSmallFrameRightSizingTemplate = 35;
		public const int WindowFrameBottomSizingTemplate = 36;
		public const int WindowSmallFrameBottomSizingTemplate = 37;

		/// <summary>
		/// ButtonCheckBox (3) is the part drawn for each item's box by the checked list box
		/// renderer. RebarBand and ToolBarSplitButton share the value 3, so pairing it with the
		/// wrong class draws an unrelated part.
		/// </summary>
		public const int ButtonPushButton = 1;
		public const int ButtonRadioButton = 2;
		public const int ButtonCheckBox = 3;
		public const int ButtonGroupBox = 4;
		public const int ButtonUserButton = 5;

		public const int RebarGripper = 1;
		public const int RebarGripperVert = 2;
		public const int RebarBand = 3;
		public const int RebarChevron = 4;
		public const int RebarChevronVert = 5;

		/// <summary>
		/// Separator orientation is chosen by part number: 5 for horizontal and 6 for vertical.
		/// </summary>
		public const int ToolBarButton = 1;
		public const int ToolBarDropDownButton = 2;
		public const int ToolBarSplitButton = 3;
		public const int ToolBarSplitButtonDropDown = 4;
		public const int ToolBarSeparator = 5;
		public const int ToolBarSeparatorVert = 6;

		public const int StatusPane = 1;
		public const int StatusGripperPane = 2;
		public const int StatusGripper = 3;

		public const int MenuMenuItem = 1;
		public const int MenuMenuDropDown = 2;
		public const int MenuMenuBarItem = 3;
		public const int MenuMenuBarDropDown = 4;
		public const int MenuChevron = 5;
		public const int MenuSeparator = 6;

		public const int ListViewListItem = 1;
		public const int ListViewListGroup = 2;
		public const int ListViewListDetail = 3;
		public const int ListViewListSortedDetail = 4;
		public const int ListViewEmptyText = 5;

		public const int HeaderItem = 1;
		public const int HeaderItemLeft = 2;
		public const int HeaderItemRight = 3;
		public const int HeaderSortArrow = 4;

		public const int ProgressBar = 1;
		public const int ProgressBarVert = 2;
		public const int ProgressChunk = 3;
		public const int ProgressChunkVert = 4;

		/// <summary>
		/// Tab parts 1 to 8 are item variants that differ by top placement and by which edges they
		/// cover. The pane and body follow at 9 and 10.
		/// </summary>
		public const int TabItem = 1;
		public const int TabItemLeftEdge = 2;
		public const int TabItemRightEdge = 3;
		public const int TabItemBothEdge = 4;
		public const int TabTopTabItem = 5;
		public const int TabTopTabItemLeftEdge = 6;
		public const int TabTopTabItemRightEdge = 7;
		public const int TabTopTabItemBothEdge = 8;
		public const int TabPane = 9;
		public const int TabBody = 10;

		/// <summary>
		/// The track bar has six thumb variants, 3 through 8, that differ by direction. The tick
		/// parts come last, at 9 and 10.
		/// </summary>
		public const int TrackBarTrack = 1;
		public const int TrackBarTrackVert = 2;
		public const int TrackBarThumb = 3;
		public const int TrackBarThumbBottom = 4;
		public const int TrackBarThumbTop = 5;
		public const int TrackBarThumbVert = 6;
		public const int TrackBarThumbLeft = 7;
		public const int TrackBarThumbRight = 8;
		public const int TrackBarTics = 9;
		public const int TrackBarTicsVert = 10;

		public const int ToolTipStandard = 1;
		public const int ToolTipStandardTitle = 2;
		public const int ToolTipBalloon = 3;
		public const int ToolTipBalloonTitle = 4;
		public const int ToolTipClose = 5;

		public const int TreeViewTreeItem = 1;
		public const int TreeViewGlyph = 2;
		public const int TreeViewBranch = 3;

		public const int PageUp = 1;
		public const int PageDown = 2;
		public const int PageUpHorz = 3;
		public const int PageDownHorz = 4;

		/// <summary>
		/// Scroll bar tracks have separate lower and upper parts for each orientation, numbered 4
		/// to 7. The grippers and the size box follow them.
		/// </summary>
		public const int ScrollBarArrowBtn = 1;
		public const int ScrollBarThumbBtnHorz = 2;
		public const int ScrollBarThumbBtnVert = 3;
		public const int ScrollBarLowerTrackHorz = 4;
		public const int ScrollBarUpperTrackHorz = 5;
		public const int ScrollBarLowerTrackVert = 6;
		public const int ScrollBarUpperTrackVert = 7;
		public const int ScrollBarGripperHorz = 8;
		public const int ScrollBarGripperVert = 9;
		public const int ScrollBarSizeBox = 10;

		public const int SpinUp = 1;
		public const int SpinDown = 2;
		public const int SpinUpHorz = 3;
		public const int SpinDownHorz = 4;

		public const int EditText = 1;
		public const int EditCaret = 2;

		/// <summary>
		/// The combo box group has a single part, and its value 1 matches the first part of every
		/// other group.
		/// </summary>
		public const int ComboBoxDropDownButton = 1;

		public const int ClockTime = 1;

		public const int TrayNotifyBackground = 1;
		public const int TrayNotifyAnimBackground = 2;

		public const int TaskBarBackgroundBottom = 1;
		public const int TaskBarBackgroundRight = 2;
		public const int TaskBarBackgroundTop = 3;
		public const int TaskBarBackgroundLeft = 4;
		public const int TaskBarSizingBarBottom = 5;
		public const int TaskBarSizingBarRight = 6;
		public const int TaskBarSizingBarTop = 7;
		public const int TaskBarSizingBarLeft = 8;

		public const int TaskBandGroupCount = 1;
		public const int TaskBandFlashButton = 2;
		public const int TaskBandFlashButtonGroupMenu = 3;

		/// <summary>
		/// The start panel parts run from 1 to 11 with no gaps.
		/// </summary>
		public const int StartPanelUserPane = 1;
		public const int StartPanelMorePrograms = 2;
		public const int StartPanelMoreProgramsArrow = 3;
		public const int StartPanelProgList = 4;
		public const int StartPanelProgListSeparator = 5;
		public const int StartPanelPlacesList = 6;
		public const int StartPanelPlacesListSeparator = 7;
		public const int StartPanelLogoff = 8;
		public const int StartPanelLogoffButtonS = 9;
		public const int StartPanelUserPicture = 10;
		public const int StartPanelPreview = 11;

		/// <summary>
		/// The header, normal-group and special-group entries repeat the same sequence of
		/// background, collapse, expand and head. This puts the special group's parts exactly four
		/// above the normal group's, for example 6 and 10 for collapse.
		/// </summary>
		public const int ExplorerBarHeaderBackground = 1;
		public const int ExplorerBarHeaderClose = 2;
		public const int ExplorerBarHeaderPin = 3;
		public const int ExplorerBarIEBarMenu = 4;
		public const int ExplorerBarNormalGroupBackground = 5;
		public const int ExplorerBarNormalGroupCollapse = 6;
		public const int ExplorerBarNormalGroupExpand = 7;
		public const int ExplorerBarNormalGroupHead = 8;
		public const int ExplorerBarSpecialGroupBackground = 9;
		public const int ExplorerBarSpecialGroupCollapse = 10;
		public const int ExplorerBarSpecialGroupExpand = 11;
		public const int ExplorerBarSpecialGroupHead = 12;

		/// <summary>
		/// The last group holds two parts, 1 and 2. Like every other group, these numbers overlap
		/// the rest and need the menu band class to be meaningful.
		/// </summary>
		public const int MenuBandNewAppButton = 1;
		public const int MenuBandSeparator = 2;
	}
}
