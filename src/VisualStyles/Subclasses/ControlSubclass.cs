/*
 * Adds themed painting to Windows Forms controls by taking over their window procedures.
 * Initialize creates one CallWndProcHook that passes messages to a MessageFilter, and on WM_CREATE
 * that filter calls CreateSubclass, which picks a derived subclass by control type and stores it
 * in a static map keyed by the control. Each subclass attaches a native window to the control's
 * handle, so messages pass through PreProcessMessage and the overridable ProcessMessage before
 * default handling. Controls that support it paint into a memory buffer shared per top-level
 * control, taking their background from the parent's subclass through WM_PRINTCLIENT. Refresh
 * stamps track whether that buffer area still holds a clean background.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Skybound.VisualStyles.Rendering;
using Skybound.Windows;
using Skybound.Windows.Graphics;
using Skybound.Windows.InteropServices;
using Skybound.Windows.Management;
using Message = System.Windows.Forms.Message;

namespace Skybound.VisualStyles.Subclasses
{
    internal abstract class ControlSubclass
    {
        /// <summary>
        /// Maps each Control to its ControlSubclass. CreateSubclass adds entries and the control's
        /// Disposed event removes them, so lookups through GetSubclass return null for controls
        /// that were never subclassed.
        /// </summary>
        private static Hashtable ControlMap = new Hashtable();

        private delegate bool ShouldSerializeMethod();
        private delegate Control GetTopLevelControlMethod();

        /// <summary>
        /// Bound to the control's own ShouldSerializeBackColor and TopLevelControl getter in the
        /// constructor, so these wrappers can call them on the control without a cast.
        /// </summary>
        private ShouldSerializeMethod _ShouldSerializeBackColor;
        private GetTopLevelControlMethod _GetTopLevelControl;

        /// <summary>
        /// Created once by Initialize and shared by all subclasses; ApplicationExit turns it off.
        /// </summary>
        private static CallWndProcHook WndProcHook;

        private SubclassNativeWindow Window;
        private WindowBuffer _Buffer;
        private Control _OpaqueParent;
        /// <summary>
        /// int.MaxValue means the control has not painted since it was created or last moved.
        /// NextRefreshStamp replaces it with a global counter value, and IsBufferBackgroundDirty
        /// compares it with the parent's stamp.
        /// </summary>
        private int _RefreshStamp = int.MaxValue;

        /// <summary>
        ///   A flag which is set on the abstract base class ControlSubclass to indicate whether or not
        ///   the control has intentionally been disabled from using visual styles.</summary>
        private bool _IsThemeDisabled;

        private Control _Control;
        private IntPtr _Handle;
        private Control _Parent;

        /// <summary>
        ///   Initializes a subclass for the specified control.</summary>
        protected ControlSubclass(Control control)
        {
            _Control = control;
            _Parent = control.Parent;

            // All four handlers are attached before the handle check below, so a handle created
            // later and one that already exists are handled the same way.
            control.HandleCreated += Control_HandleCreated;
            control.HandleDestroyed += Control_HandleDestroyed;
            control.ParentChanged += Control_ParentChanged;
            control.Disposed += Control_Disposed;

            // When the control already has a window, the handler runs now to attach the native
            // window, because HandleCreated will not fire again for that handle.
            if (control.IsHandleCreated) Control_HandleCreated(control, EventArgs.Empty);

            // This two-argument overload throws if no matching method can be bound, while the
            // five-argument call below passes throwOnBindFailure false and returns null, which
            // lets the ?? fall back to the public getter.
            _ShouldSerializeBackColor = Delegate.CreateDelegate(typeof(ShouldSerializeMethod), control, "ShouldSerializeBackColor") as ShouldSerializeMethod;
            // Runtimes without the internal getter (Mono) bind the public one.
            _GetTopLevelControl = (Delegate.CreateDelegate(typeof(GetTopLevelControlMethod), control, "get_TopLevelControlInternal", false, false)
                ?? Delegate.CreateDelegate(typeof(GetTopLevelControlMethod), control, "get_TopLevelControl")) as GetTopLevelControlMethod;
        }

        public bool ShouldSerializeBackColor()
        {
            return _ShouldSerializeBackColor();
        }

        public Control TopLevelControl
        {
            get { return _GetTopLevelControl(); }
        }

        /// <summary>
        ///   Initializes the <see cref="ControlSubclass"/> class.</summary>
        public static void Initialize()
        {
            // The hook is created only on the first call. Enabled is set on every call, so a later
            // Initialize turns the hook back on.
            if (WndProcHook == null)
            {
                WndProcHook = new CallWndProcHook(new MessageFilter());
                Application.ApplicationExit += Application_ApplicationExit;
            }

            WndProcHook.Enabled = true;
        }

        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            WndProcHook.Enabled = false;
        }

        /// <summary>
        /// The order of the branches matters. LinkLabel is tested before Label, and a child of an
        /// UpDownBase is tested before the plain TextBox branch. A control that matches a branch
        /// whose runtime check fails stays without a subclass and does not fall through. For
        /// example, a LinkLabel on a runtime whose major version is not 1 gets no subclass, even
        /// though it is also a Label.
        /// </summary>
        private static void CreateSubclass(Control control)
        {
            ControlSubclass subclass = null;

            // create a specific subclass type based on the control type
            if (control is Button || control is CheckBox || control is RadioButton)
            {
                if (Environment.Version.Major == 1) subclass = new ButtonControlSubclass(control);
            }
            else if (control is TrackBar)
                subclass = new ButtonControlSubclass(control);
            else if (control is TabPage)
                subclass = new TabPageSubclass(control as TabPage);
            else if (control is GroupBox || control is Panel)
                subclass = new TransparentContainerSubclass(control);
            else if (control is LinkLabel)
            {
                if (Environment.Version.Major == 1) subclass = new LinkLabelSubclass(control as LinkLabel);
            }
            else if (control is Label || control is PictureBox)
            {
                if (Environment.Version.Major == 1) subclass = new TransparentContainerSubclass(control);
            }
            else if (control is UserControl)
                subclass = new TransparentContainerSubclass(control);
            else if (control is UpDownBase)
                subclass = new UpDownBaseSubclass(control as UpDownBase);
            else if (control.Parent is UpDownBase)
            {
                Control p = control.Parent;
                // The child of an UpDownBase is subclassed only once the parent holds at least two
                // children. The buttons part is matched by its type name, and the edit part is
                // matched as a TextBox.
                if (p.Controls.Count >= 2)
                {
                    if (control.GetType().Name == "UpDownButtons") subclass = new ButtonControlSubclass(control);
                    else if (control is TextBox) subclass = new TextBoxSubclass(control as TextBox);
                }
            }
            else if (control is TextBox)
                subclass = new TextBoxSubclass(control as TextBox);
            else if (control is TabControl)
                subclass = new TabControlSubclass(control as TabControl);
            else if (control is CheckedListBox)
            {
                if (Environment.Version.Major == 1) subclass = new CheckedListBoxSubclass(control as CheckedListBox);
            }
            else if (control is ToolBar)
            {
                subclass = new ToolBarSubclass(control as ToolBar);
            }
            else if (control is Splitter)
            {
                subclass = new TransparentContainerSubclass(control);
            }

            if (subclass != null)
            {
                // The indexer replaces any existing entry for the same control, so the map never
                // holds two subclasses for one control.
                ControlMap[control] = subclass;
            }
        }

        /// <summary>
        /// With no subclass yet, true creates one right away if the window exists. Otherwise it
        /// makes sure the hook is running, so the subclass is created when WM_CREATE arrives. With
        /// an existing subclass, the state changes only when value equals IsThemeDisabled. For
        /// example, value true with IsThemeDisabled true sets it to false and repaints the control
        /// and its children. Passing false with no subclass does nothing.
        /// </summary>
        public static void SetSubclassed(Control control, bool value)
        {
            ControlSubclass subclass = GetSubclass(control);

            if (subclass == null)
            {
                if (value)
                {
                    if (control.IsHandleCreated) CreateSubclass(control);
                    else Initialize();
                }
            }
            else
            {
                if (value == subclass.IsThemeDisabled)
                {
                    subclass.IsThemeDisabled = !value;
                    subclass.Control.Invalidate(true);
                }
            }
        }

        public static ControlSubclass GetSubclass(Control control)
        {
            // The Hashtable indexer returns null for a missing key, and the as cast turns that
            // into a null subclass.
            return ControlMap[control] as ControlSubclass;
        }

        private void Control_HandleCreated(object sender, EventArgs e)
        {
            // Comparing with the stored handle skips the work when the constructor and the event
            // report the same handle.
            if (_Handle != Control.Handle)
            {
                // _Handle must be set before the native window is built, because
                // SubclassNativeWindow attaches to subclass.Handle.
                _Handle = Control.Handle;
                if (Window == null) Window = new SubclassNativeWindow(this);
                UpdateUIState();
            }
        }

        private void Control_HandleDestroyed(object sender, EventArgs e)
        {
            // Clearing the window here means a recreated handle gets a new SubclassNativeWindow in
            // Control_HandleCreated.
            _Handle = IntPtr.Zero;
            Window = null;
        }

        private void Control_Disposed(object sender, EventArgs e)
        {
            ControlMap.Remove(Control);
        }

        protected void BaseWndProc(ref Message m)
        {
            // Sends the message to the window procedure the control had before subclassing,
            // skipping PreProcessMessage, so the handlers can run default processing and then draw
            // over it.
            Window.DefWndProc(ref m);
        }

        /// <summary>
        ///   Obtains the buffer that is used to draw the control.</summary>
        protected WindowBuffer Buffer
        {
            get
            {
                // The buffer is looked up again when none is cached or the cached buffer's control
                // has lost its handle. It stays null when there is no top-level control, and
                // callers then leave painting to the default procedure.
                if (_Buffer == null || !_Buffer.Control.IsHandleCreated)
                {
                    Control top = TopLevelControl;
                    if (top != null) _Buffer = WindowBuffer.FromControl(top);
                }
                return _Buffer;
            }
        }

        /// <summary>
        ///   Rectangle occupied by this control within the buffer of the top level control.</summary>
        public Rectangle BufferRectangle
        {
            // Uses the window location from BufferLocation with the client size, so the rectangle
            // starts at the window's outer corner inside the buffer.
            get { return new Rectangle(BufferLocation, ClientRectangle.Size); }
        }

        /// <summary>
        ///   Location of this control within the buffer of the top level control.</summary>
        public Point BufferLocation
        {
            get
            {
                Control topLevelControl = TopLevelControl;
                // The top-level control's buffer lines up with its own client area, so its offset
                // is zero.
                if (topLevelControl == Control) return Point.Empty;

                Rectangle ctlScreen = GetWindowRectangle(Handle, CoordSpace.Screen);
                Rectangle topScreen = GetClientRectangle(topLevelControl.Handle, CoordSpace.Screen);
                // Both rectangles are in screen coordinates. For example, a window at (150,220)
                // inside a top-level client area at (100,200) sits at (50,20) in the buffer.
                return new Point(ctlScreen.X - topScreen.X, ctlScreen.Y - topScreen.Y);
            }
        }

        /// <summary>
        ///   Finds the first upward container control which has an opaque background,
        ///   or the outermost container if none is opaque.</summary>
        public Control FindOpaqueParent()
        {
            // The result is cached after the first search and returned on every later call.
            if (_OpaqueParent != null) return _OpaqueParent;

            Control ctl = Control;
            // The search starts at the control itself, so an opaque control returns itself. It
            // stops at the first opaque ancestor or at the outermost one, even if that one is
            // transparent.
            while (ctl != null && !IsOpaqueParent(ctl) && ctl.Parent != null)
                ctl = ctl.Parent;

            return _OpaqueParent = ctl;
        }

        /// <summary>
        ///   Determines whether the specified control is an opaque parent.</summary>
        public static bool IsOpaqueParent(Control control)
        {
            // A TabControl counts as opaque here even though IsTransparent reports it as
            // transparent, so the search for an opaque parent stops at a tab control.
            return control is TabControl || !IsTransparent(control);
        }

        /// <summary>
        ///   Determines whether the specified control has a transparent or filled in background.</summary>
        /// <param name="control">
        ///   The <see cref="System.Windows.Forms.Control"/> to check.</param>
        public static bool IsTransparent(Control control)
        {
            // textboxes and updowns are not transparent when enabled and editable

            if (control is TextBox)
            {
                // A TextBox shows the parent's background only when its color is the Window or
                // Control system color and it is disabled or read-only. For example, an enabled,
                // read-only box with SystemColors.Control is transparent, and an enabled, editable
                // one is not.
                return (
                    (control.BackColor.Equals(SystemColors.Window) ||
                    control.BackColor.Equals(SystemColors.Control)) &&
                    (!control.Enabled || (control as TextBox).ReadOnly));

            }
            else if (control is UpDownBase)
            {
                return (
                    (control.BackColor.Equals(SystemColors.Window) ||
                    control.BackColor.Equals(SystemColors.Control)) &&
                    (!control.Enabled || (control as UpDownBase).ReadOnly));
            }
            else if (control.AccessibleRole == AccessibleRole.SpinButton)
            {
                return false;
            }
            else if (control is TabControl)
            {
                return true;
            }
            else if (control is ButtonBase)
            {
                // Buttons are transparent when their color is Color.Transparent or when
                // ControlRenderer.ShouldSerializeBackColor reports false for them.
                return control.BackColor.Equals(Color.Transparent) ||
                    !ControlRenderer.ShouldSerializeBackColor(control);
            }
            else if (control is ToolBar)
            {
                return true;
            }
            else if (control is TabPage && (control.Parent as TabControl).Appearance != TabAppearance.Normal)
            {
                return false;
            }
            else if (control is GroupBox || control is Label || control is Panel ||
                control is UserControl || control is PictureBox || control is TrackBar ||
                control is Splitter)
            {
                return control.BackColor.Equals(Color.Transparent) ||
                    !ControlRenderer.ShouldSerializeBackColor(control);
            }

            // Any control type not listed above is treated as opaque.
            return false;
        }

        /// <summary>
        /// The area that PaintWithoutErrorHandling fills with the parent's background, in client
        /// coordinates. Derived classes can override it to narrow that area.
        /// </summary>
        protected virtual Rectangle GetTransparentBounds()
        {
            return ClientRectangle;
        }

        /// <summary>
        ///   Gets the client bounds of a window in the specified coordinate space.</summary>
        public static Rectangle GetClientRectangle(IntPtr windowHandle, CoordSpace space)
        {
            // GetClientRect always returns a rectangle at (0,0), so clientRect.Location is the
            // client origin in client coordinates.
            User32.GetClientRect(windowHandle, out RECT rawRect);
            var clientRect = rawRect.ToRectangle();

            switch (space)
            {
                case CoordSpace.Client: return clientRect;
                // The client origin on screen minus the window's screen corner gives the client
                // area's offset inside its own window. For example, a 2-pixel border gives (2,2).
                case CoordSpace.Window:

                    User32.GetWindowRect(windowHandle, out RECT rawWindowRect);
                    var location = PointToScreen(windowHandle, clientRect.Location);
                    var offset = new Size(rawWindowRect.Left, rawWindowRect.Top);
                    return new Rectangle(location - offset, clientRect.Size);

                case CoordSpace.ParentClient:

                    var screenClientRect = new Rectangle(PointToScreen(windowHandle, clientRect.Location), clientRect.Size);
                    var parentRect = GetClientRectangle(User32.GetParent(windowHandle), CoordSpace.Screen);
                    // Subtracts the parent's client origin on screen, so the result is relative to
                    // the parent's client area.
                    return new Rectangle(screenClientRect.Location - new Size(parentRect.Location), screenClientRect.Size);

                // Any other space, including Screen, returns the client area in screen
                // coordinates.
                default: return new Rectangle(PointToScreen(windowHandle, clientRect.Location), clientRect.Size);
            }
        }

        /// <summary>
        ///   Gets the bounds of a window in the specified coordinate space.</summary>
        public static Rectangle GetWindowRectangle(IntPtr windowHandle, CoordSpace space)
        {
            User32.GetWindowRect(windowHandle, out RECT rawRect);
            var winRect = rawRect.ToRectangle();

            switch (space)
            {
                case CoordSpace.Client:

                    // The Client and ParentClient cases compute the same thing: the whole window
                    // relative to the parent's client area.
                    var parentRect = GetClientRectangle(User32.GetParent(windowHandle), CoordSpace.Screen);
                    return new Rectangle(winRect.Location - new Size(parentRect.Location), winRect.Size);

                // In Window space the window starts at its own origin, so only the size is kept.
                case CoordSpace.Window: return new Rectangle(Point.Empty, winRect.Size);

                case CoordSpace.ParentClient:

                    var parentScreenRect = GetClientRectangle(User32.GetParent(windowHandle), CoordSpace.Screen);
                    return new Rectangle(winRect.Location - new Size(parentScreenRect.Location), winRect.Size);

                default: return winRect;
            }
        }

        /// <summary>
        ///   Maps a point from a window's client space to screen space.</summary>
        public static Point PointToScreen(IntPtr windowHandle, Point clientPt)
        {
            var apiPoint = new POINTAPI(clientPt.X, clientPt.Y);
            User32.ClientToScreen(windowHandle, ref apiPoint);

            return new Point(apiPoint.X, apiPoint.Y);
        }

        /// <summary>
        ///   Gets the size of the control.</summary>
        public Size Size
        {
            // Includes the non-client area, unlike ClientRectangle.
            get { return GetWindowRectangle(Handle, CoordSpace.Screen).Size; }
        }

        /// <summary>
        ///   Gets the client rectangle of the control.</summary>
        public Rectangle ClientRectangle
        {
            get { return GetClientRectangle(Handle, CoordSpace.Client); }
        }

        /// <summary>
        ///   Gets a boolean indicating whether the subclassed control has had visual styles
        ///   rendering selectively disabled.</summary>
        public virtual bool IsThemeDisabled
        {
            get { return _IsThemeDisabled; }
            // Derived classes may override this. SetSubclassed sets it, and PreProcessMessage and
            // PaintControlBackground read it.
            set { _IsThemeDisabled = value; }
        }

        /// <summary>
        ///   This Control associated with this subclass.</summary>
        public Control Control
        {
            get { return _Control; }
        }

        /// <summary>
        ///   The HWND handle of the control.</summary>
        public IntPtr Handle
        {
            get { return _Handle; }
        }

        /// <summary>
        ///   This Control's Parent.</summary>
        public Control Parent
        {
            get { return _Parent; }
        }

        /// <summary>
        ///   Handles the ParentChanged event.</summary>
        private void Control_ParentChanged(object sender, EventArgs e)
        {
            // Only this handler updates the cached parent after the constructor. Derived classes
            // react through OnParentChanged.
            _Parent = Control.Parent;
            OnParentChanged();
        }

        /// <summary>
        ///   Called when the parent of the control changes.</summary>
        protected virtual void OnParentChanged()
        {
        }

        private bool PreProcessMessage(ref Message m)
        {
            // Returning false here lets SubclassNativeWindow send the message on to the normal
            // window procedure, so a disabled theme leaves the control's own painting untouched.
            if (IsThemeDisabled || !ThemeInformation.VisualStylesEnabled)
            {
                return false;
            }

            return ProcessMessage(ref m);
        }

        /// <summary>
        /// Returning true means the message was handled and the base window procedure is skipped.
        /// Overrides can handle more messages and call this for the rest.
        /// </summary>
        protected virtual bool ProcessMessage(ref Message m)
        {
            switch (m.Msg)
            {
                case Msgs.WM_WINDOWPOSCHANGING: return WmWindowPosChanging(ref m);
                case Msgs.WM_ERASEBKGND: return WmEraseBkgnd(ref m);
                case Msgs.WM_PAINT: return WmPaint(ref m);
                case Msgs.WM_PRINT: return WmPrint(ref m);
                case Msgs.WM_PRINTCLIENT: return WmPrintClient(ref m);
                case Msgs.WM_NCPAINT: return WmNcPaint(ref m);
                case Msgs.WM_UPDATEUISTATE: return WmUpdateUIState(ref m);
            }

            return false;
        }

        private bool WmWindowPosChanging(ref Message m)
        {
            // A move or resize resets the stamp to the "not painted" value, so child controls
            // treat the buffer under this control as dirty. It returns false so default processing
            // still runs.
            _RefreshStamp = int.MaxValue;
            return false;
        }

        private bool WmEraseBkgnd(ref Message m)
        {
            if (SupportPaintControl)
            {
                // With the counter at zero, the erase is reported as done without drawing, because
                // WM_PAINT draws the background into the buffer. A nonzero result tells Windows
                // the background has been erased.
                if (_PaintDuringWmEraseBkgnd == 0)
                {
                    m.Result = new IntPtr(-1);
                    return true;
                }
                PaintControlBackground(DeviceContext.FromHandle(m.WParam), Point.Empty);
                m.Result = new IntPtr(-1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shared by all subclasses. Calls to PaintDuringWmEraseBkgnd must be paired, true then
        /// false, or every later erase keeps painting.
        /// </summary>
        private static int _PaintDuringWmEraseBkgnd;

        protected static void PaintDuringWmEraseBkgnd(bool enable)
        {
            _PaintDuringWmEraseBkgnd += enable ? 1 : -1;
        }

        protected int RefreshStamp
        {
            get { return _RefreshStamp; }
        }

        private static int _NextRefreshStamp;

        protected void NextRefreshStamp()
        {
            // Each call takes the next global value, so a later paint always has a higher stamp.
            // For example, with the counter at 7, this control's stamp becomes 8.
            _RefreshStamp = _NextRefreshStamp = _NextRefreshStamp + 1;
        }

        protected bool IsBufferBackgroundDirty
        {
            get
            {
                // A parent stamp higher than this control's stamp means the parent repainted into
                // the shared buffer after this control last drew, so the area is clean. For
                // example, parent 9 and child 8 give false, while parent 5 and child 8 give true.
                // A parent stamp of int.MaxValue, or a parent with no subclass, always counts as
                // dirty.
                ControlSubclass subclass = GetSubclass(Parent);
                if (subclass != null) return (subclass.RefreshStamp <= RefreshStamp || subclass.RefreshStamp == int.MaxValue);
                return true;
            }
        }

        /// <summary>
        /// Once a paint throws, this holds the exception text, and every later WM_PAINT draws that
        /// text instead of trying to paint the control again.
        /// </summary>
        private string WmPaintException;

        /// <summary>
        ///   Paints a frame of a subclassed (graphical) control.</summary>
        private bool WmPaint(ref Message m)
        {
            if (SupportPaintControl)
            {
                // Without a buffer the message is left for default painting. Returning before
                // BeginPaint keeps the update region for the default handler.
                if (Buffer == null) return false;

                User32.BeginPaint(m.HWnd, out PAINTSTRUCT ps);
                try
                {
                    if (WmPaintException != null)
                    {
                        PaintException(ref ps);
                    }
                    else
                    {
                        PaintWithoutErrorHandling(ref ps);
                    }
                }
                catch (Exception ex)
                {
                    WmPaintException = ex.ToString();
                    PaintException(ref ps);
                    // The error frame is drawn first, and then the exception is raised through the
                    // application's ThreadException handling.
                    Application.OnThreadException(ex);
                }
                finally
                {
                    // EndPaint runs in the finally block, so the paint cycle is closed even after
                    // a failure.
                    User32.EndPaint(m.HWnd, ref ps);
                }

                return true;
            }

            return false;
        }

        private void PaintWithoutErrorHandling(ref PAINTSTRUCT ps)
        {
            Rectangle psRect = ps.rcPaint.ToRectangle();
            WindowBuffer buffer = Buffer;

            // paint the background from the parent container
            if (!IsTransparent(Control) || IsBufferBackgroundDirty)
            {
                Rectangle transparentBounds = GetTransparentBounds();
                transparentBounds.Offset(BufferLocation);
                // CombineClip returns the previous clip, and SetClip restores it after the
                // background is drawn. Without the restore, later drawing into the shared buffer
                // stays limited to this control's area.
                using (WindowsRegion clipRegion = buffer.DC.CombineClip(transparentBounds, WindowsCombineMode.Intersect))
                {
                    PaintControlBackground(buffer.DC, BufferLocation);
                    buffer.DC.SetClip(clipRegion);
                }
            }

            // The invalid rectangle is moved into buffer coordinates. For example, a paint
            // rectangle (0,0,50,20) with BufferLocation (30,40) becomes (30,40,50,20).
            Rectangle buffPsRect = psRect;
            buffPsRect.Offset(BufferLocation);
            PaintControl(buffer.DC, PaintControlFlags.None, BufferRectangle, buffPsRect);

            // A new stamp is taken only when the whole display rectangle was repainted, because a
            // partial paint leaves older drawing in the rest of the buffer area.
            if (psRect.Contains(Control.DisplayRectangle)) NextRefreshStamp();
            // Copies the finished area from the buffer to the window's paint DC, so the screen is
            // updated in one step.
            DeviceContext.FromHandle(ps.hdc).DrawFromDevice(buffer.DC, psRect, buffPsRect.Location);
        }

        private void PaintException(ref PAINTSTRUCT ps)
        {
            // Draws a two-pixel red frame and a white fill, then the stored exception text wrapped
            // inside a three-pixel inset, in the menu font.
            DeviceContext dc = DeviceContext.FromHandle(ps.hdc);
            Rectangle rect = ClientRectangle;
            dc.DrawRectangle(Color.Red, rect);
            dc.DrawRectangle(Color.Red, Rectangle.Inflate(rect, -1, -1));
            dc.FillRectangle(Color.White, Rectangle.Inflate(rect, -2, -2));

            using (var font = new WindowsFont(SystemInformation.MenuFont))
            {
                dc.Select(font);
                ThemePaint.DrawText(ps.hdc, ThemeClasses.Edit, 0, 0, WmPaintException, Rectangle.Inflate(rect, -3, -3), ThemeTextFlags.WordWrap);
                dc.Unselect();
            }
        }

        /// <summary>
        ///   Paints a dynamic subclassed control.</summary>
        private bool WmPrintClient(ref Message m)
        {
            if (SupportPaintControl && Buffer != null)
            {
                DeviceContext dc = DeviceContext.FromHandle(m.WParam);
                // The DC is the shared buffer when a child asked this control for its background
                // through PaintControlBackground. In that case the background is repainted only if
                // needed, and the control paints only its display rectangle.
                bool isBuffered = (dc.Handle == Buffer.DC.Handle);
                Rectangle bounds = ClientRectangle;

                if (!isBuffered || !IsTransparent(Control) || IsBufferBackgroundDirty)
                {
                    PaintControlBackground(dc, Point.Empty);
                }
                PaintControl(dc, isBuffered ? PaintControlFlags.OnlyDisplayRectangle : 0, bounds, bounds);
                return true;
            }
            return false;
        }

        /// <summary>
        ///  Paints the background behind the control at the specified location.</summary>
        public void PaintControlBackground(DeviceContext dc, Point location)
        {
            // The name is inverted: true here means the control fills its own background through
            // InvokePaintBackground. Transparent controls first ask the parent's subclass to print
            // into the DC.
            bool paintTransparentBackground = !IsTransparent(Control);

            if (!paintTransparentBackground)
            {
                ControlSubclass parentSubclass = GetSubclass(Parent);

                if (parentSubclass != null && !parentSubclass.IsThemeDisabled)
                {
                    IntPtr parentHandle = Parent.Handle;
                    // Moves the DC origin so the parent's client coordinates line up with this
                    // control's position in the DC. For example, a child offset of (10,5) with
                    // location (30,40) shifts the origin by (-20,-35). The previous origin is
                    // restored afterward.
                    Point difference = CalculateWindowOffset(parentHandle, Handle);
                    Point origin = dc.OffsetOrigin(difference.X - location.X, difference.Y - location.Y);
                    // PRF_CLIENT asks the parent to paint its client area. When the parent's
                    // subclass does not handle the message, the control falls back to painting its
                    // own background.
                    Message message = Message.Create(parentHandle, Msgs.WM_PRINTCLIENT, dc.Handle, new IntPtr(User32.PRF_CLIENT));
                    // The parent's WmPrintClient may in turn call its own PaintControlBackground,
                    // so the request can climb through several transparent containers. If the
                    // parent does not handle it, the control fills its own background.
                    paintTransparentBackground = !parentSubclass.PreProcessMessage(ref message);
                    dc.Origin = origin;
                }
                else paintTransparentBackground = true;
            }

            if (paintTransparentBackground)
            {
                // Moves the origin so the control's (0,0) falls at location in the DC, then
                // restores the previous origin once the background is painted.
                Point origin = dc.OffsetOrigin(-location.X, -location.Y);
                using (var g = Graphics.FromHdc(dc.Handle))
                {
                    InvokePaintBackground(Control, g, ClientRectangle);
                }
                dc.Origin = origin;
            }
        }

        protected Point CalculateWindowOffset(IntPtr parentHwnd, IntPtr childHwnd)
        {
            // Both client areas are taken in screen coordinates, so the result is the child's
            // client origin relative to the parent's client origin.
            Rectangle parentRectangle = GetClientRectangle(parentHwnd, CoordSpace.Screen);
            Rectangle childRectangle = GetClientRectangle(childHwnd, CoordSpace.Screen);
            return new Point(childRectangle.X - parentRectangle.X, childRectangle.Y - parentRectangle.Y);
        }

        /// <summary>
        /// False by default, so WM_PAINT, WM_ERASEBKGND and WM_PRINTCLIENT pass through unchanged
        /// unless a derived class takes over painting.
        /// </summary>
        protected virtual bool SupportPaintControl
        {
            get { return false; }
        }

        [Flags]
        protected enum PaintControlFlags
        {
            None = 0,
            OnlyDisplayRectangle = 1
        }

        /// <summary>
        /// Derived classes draw the control here. bounds and clipBounds are in the DC's
        /// coordinates: buffer coordinates from WM_PAINT and client coordinates from
        /// WM_PRINTCLIENT.
        /// </summary>
        protected virtual void PaintControl(DeviceContext dc, PaintControlFlags flags, Rectangle bounds, Rectangle clipBounds)
        {
        }

        private bool WmPrint(ref Message m)
        {
            // PRF_NONCLIENT asks for the non-client area to be printed. The default printing runs
            // first, then the themed edge is drawn over it.
            int flags = m.LParam.ToInt32();

            // Messages without PRF_NONCLIENT, or windows without a client edge, are left entirely
            // to the default procedure.
            if (((flags & User32.PRF_NONCLIENT) == User32.PRF_NONCLIENT) &&
                HasClientEdge)
            {
                BaseWndProc(ref m);

                PaintClientEdge(DeviceContext.FromHandle(m.WParam), true);
                return true;
            }

            return false;
        }

        private bool HasClientEdge
        {
            // Reads the extended window style each time, so a style change takes effect on the
            // next message.
            get { return (User32.GetWindowLong(Handle, User32.GWL_EXSTYLE) & (uint)User32.WS_EX_CLIENTEDGE) == (uint)User32.WS_EX_CLIENTEDGE; }
        }

        private bool WmNcPaint(ref Message m)
        {
            if (HasClientEdge)
            {
                // A TextBox keeps its default non-client painting and only has the themed edge
                // drawn over it afterward.
                if (Control is TextBox)
                {
                    BaseWndProc(ref m);
                }
                else
                {
                    // The default painting gets a region built from the window rectangle inset by
                    // two pixels and the client rectangle, both in screen coordinates as
                    // WM_NCPAINT uses. The themed edge then covers the outer two pixels.
                    Rectangle windowScreen = Rectangle.Inflate(GetWindowRectangle(Handle, CoordSpace.Screen), -2, -2);
                    Rectangle clientScreen = GetClientRectangle(Handle, CoordSpace.Screen);

                    using (var region = new WindowsRegion(windowScreen, clientScreen))
                    {
                        Message newMessage = Message.Create(m.HWnd, m.Msg, region.Handle, m.LParam);
                        BaseWndProc(ref newMessage);
                    }
                }

                using (var g = new DeviceContext(m.HWnd))
                {
                    PaintClientEdge(g, false);
                }

                // Zero tells Windows that WM_NCPAINT was handled.
                m.Result = IntPtr.Zero;
                return true;
            }

            return false;
        }

        // draw window border for client edge windows
        private void PaintClientEdge(DeviceContext dc, bool wmPrint)
        {
            // Covers the whole window, including the non-client area, with its origin at the
            // window's corner. OmitContent draws only the theme border.
            Rectangle bounds = new Rectangle(Point.Empty, Size);
            ThemePaint.Draw(dc.Handle, ThemeInformation.ThemeControl.Handle, ThemeClasses.Edit, 0, 0, bounds, bounds, ThemeDrawFlags.OmitContent);

            // fill the inner border with the back color unless a textbox painted it itself
            if (wmPrint || !(Control is TextBox))
            {
                dc.DrawRectangle(Control.BackColor, Rectangle.Inflate(bounds, -1, -1));
            }
        }

        private void UpdateUIState()
        {
            // The initial cue state is read from the window. After that, WM_UPDATEUISTATE keeps
            // it current.
            UpdateUIState(User32.SendMessage(Handle, Msgs.WM_QUERYUISTATE, 0, 0));
        }

        private void UpdateUIState(int value)
        {
            // A cleared bit means the cue is shown. For example, a value with only UISF_HIDEFOCUS
            // set hides focus rectangles and keeps keyboard accelerators visible.
            ShowFocusCues = ((value & User32.UISF_HIDEFOCUS) == 0);
            // HideAccel hides keyboard accelerators, and HideFocus hides focus rectangles. A
            // cleared bit means the cue is shown.
            ShowKeyboardCues = ((value & User32.UISF_HIDEACCEL) == 0);
        }

        private bool WmUpdateUIState(ref Message m)
        {
            // The default handler runs first, so the window's own state updates before the flags
            // are read back from it; wParam holds an action and the flags it changes, not the state.
            Window.DefWndProc(ref m);

            UpdateUIState();
            return true;
        }

        /// <summary>
        /// Set from the window's UI state when the handle is created and on each WM_UPDATEUISTATE.
        /// </summary>
        internal bool ShowFocusCues;
        internal bool ShowKeyboardCues;

        protected static void InvokePaint(Control ctl, Graphics g, Rectangle clipRect)
        {
            PaintInvoker.InvokePaint(ctl, g, clipRect);
        }

        protected static void InvokePaintBackground(Control ctl, Graphics g, Rectangle clipRect)
        {
            PaintInvoker.InvokePaintBackground(ctl, g, clipRect);
        }

        /// <summary>
        /// Derives from Control so it can call Control's protected InvokePaint and
        /// InvokePaintBackground on other controls. One private instance is created and reused for
        /// every call.
        /// </summary>
        private class PaintInvoker : Control
        {
            private PaintInvoker()
            {
            }

            private static PaintInvoker Instance = new PaintInvoker();

            public static void InvokePaint(Control ctl, Graphics g, Rectangle clipRect)
            {
                Instance.InvokePaint(ctl, new PaintEventArgs(g, clipRect));
            }

            public static void InvokePaintBackground(Control ctl, Graphics g, Rectangle clipRect)
            {
                Instance.InvokePaintBackground(ctl, new PaintEventArgs(g, clipRect));
            }
        }

        /// <summary>
        ///   Message filter to determine when to create subclasses.</summary>
        private class MessageFilter : IMessageFilter
        {
            /// <summary>
            /// Always returns false, so the filter only observes messages and never blocks them.
            /// </summary>
            public bool PreFilterMessage(ref Message m)
            {
                // Each newly created window is checked once, and controls that already have a
                // subclass are skipped.
                if (m.Msg == Msgs.WM_CREATE)
                {
                    Control control = Control.FromHandle(m.HWnd);
                    // A window that belongs to no Control, is already mapped, or is not chosen by
                    // VisualStyleFilter gets no subclass.
                    if (control != null && !ControlMap.Contains(control) && VisualStyleFilter.IsVisualStyleEnhanced(control))
                    {
                        CreateSubclass(control);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Attaches to the control's existing handle, so every message reaches PreProcessMessage
        /// first and goes to the original procedure only when it was not handled.
        /// </summary>
        private class SubclassNativeWindow : NativeWindow
        {
            private ControlSubclass Subclass;

            public SubclassNativeWindow(ControlSubclass subclass)
            {
                Subclass = subclass;
                AssignHandle(subclass.Handle);
            }

            protected override void WndProc(ref Message m)
            {
                if (!Subclass.PreProcessMessage(ref m)) base.WndProc(ref m);
            }
        }

        /// <summary>
        ///   Memory buffer used to smooth drawing.</summary>
        protected class WindowBuffer : IDisposable
        {
            private Control _Control;
            private DeviceContext _DC;
            private WindowsBitmap _Bitmap;
            private Size CreatedSize;

            private WindowBuffer(Control control)
            {
                _Control = control;
                Control.Disposed += Control_Disposed;
            }

            /// <summary>
            /// Holds one buffer for each top-level control. Subclasses under the same top-level
            /// control share it through FromControl.
            /// </summary>
            private static Hashtable Buffers = new Hashtable();

            public static WindowBuffer FromControl(Control control)
            {
                object buffer = Buffers[control];
                if (buffer == null) Buffers[control] = (buffer = new WindowBuffer(control));

                return buffer as WindowBuffer;
            }

            /// <summary>
            /// Disposing the top-level control removes its buffer from the table and frees the
            /// bitmap and DC.
            /// </summary>
            private void Control_Disposed(object sender, EventArgs e)
            {
                Buffers.Remove(_Control);
                Dispose();
            }

            public void Dispose()
            {
                Destroy();
                GC.SuppressFinalize(this);
            }

            public void Destroy()
            {
                // Checking the DC stops a second Destroy from disposing twice. Resetting
                // CreatedSize makes the next DC or Bitmap access build a new buffer.
                if (_DC != null)
                {
                    _DC.Dispose();
                    _DC = null;
                    _Bitmap.Dispose();
                    _Bitmap = null;
                    CreatedSize = Size.Empty;
                }
            }

            public Control Control
            {
                get { return _Control; }
            }

            public DeviceContext DC
            {
                get { EnsureCreated(); return _DC; }
            }

            public WindowsBitmap Bitmap
            {
                get { EnsureCreated(); return _Bitmap; }
            }

            /// <summary>
            /// The buffer only grows. It is rebuilt when the client size exceeds the created size
            /// in either dimension, and it is kept when the control shrinks.
            /// </summary>
            private void EnsureCreated()
            {
                Size clSize = Control.ClientSize;
                if (!(clSize.Width <= CreatedSize.Width && clSize.Height <= CreatedSize.Height))
                {
                    Destroy();
                    // Each dimension gets its own remainder modulo 32 added. For example, a client
                    // size of 100 by 75 gives a buffer of 104 by 86, and 96 stays 96.
                    CreatedSize = new Size(clSize.Width + (clSize.Width % 32), clSize.Height + (clSize.Height % 32));
                    _Bitmap = new WindowsBitmap(CreatedSize.Width, CreatedSize.Height, WindowsBitmapFormat.DisplayCompatible);
                    _DC = new DeviceContext(_Bitmap);
                }
            }
        }
    }
}
