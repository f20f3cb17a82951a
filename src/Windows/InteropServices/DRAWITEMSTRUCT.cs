using System;
using System.Runtime.InteropServices;

namespace Skybound.Windows.InteropServices
{
    /// <summary>
    /// Contains information about an item drawn by an owner-drawn control.
    /// This structure is passed in the WM_DRAWITEM message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DRAWITEMSTRUCT
    {
        /// <summary>
        /// The control type. This member can be one of the following values.
        /// 1 - ODT_MENU: Owner-drawn menu.
        /// 2 - ODT_LISTBOX: Owner-drawn list box.
        /// 3 - ODT_COMBOBOX: Owner-drawn combo box.
        /// 4 - ODT_BUTTON: Owner-drawn button.
        /// 5 - ODT_STATIC: Owner-drawn static control.
        /// </summary>
        public int CtlType;

        /// <summary>
        /// The control identifier. (Not used for owner-drawn menus.)
        /// </summary>
        public int CtlID;

        /// <summary>
        /// The menu item identifier for an owner-drawn menu item. For an owner-drawn list box or combo box, this member is the index of the item in the list box or combo box.
        /// Applications should check the value of CtlType before attempting to use the value of the itemID member.
        /// </summary>
        public int ItemID;

        /// <summary>
        /// The drawing action required.
        /// </summary>
        public int ItemAction;

        /// <summary>
        /// Specifies the visual state of the item after the current drawing action.
        /// </summary>
        public int ItemState;

        /// <summary>
        /// A handle to the control or menu to be drawn.
        /// </summary>
        public IntPtr HwndItem;

        /// <summary>
        /// A handle to the device context used when drawing the item.
        /// </summary>
        public IntPtr Hdc;

        /// <summary>
        /// A RECT structure that defines the boundaries of the item to be drawn.
        /// </summary>
        public RECT rcItem;

        /// <summary>
        /// The application-defined value associated with the item.
        /// </summary>
        public int ItemData;
    }
}
