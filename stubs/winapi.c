/* Stand-in for the Windows API on Mono (user32, gdi32, uxtheme, kernel32, comctl32).
 * Not part of the library: each entry point is a one-line trampoline that boots the managed
 * half (WindowsStandIn.dll, beside this file) on the first call and forwards to it. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <string.h>

typedef void *P;
typedef int I;
typedef struct { int x, y; } POINTAPI;

#define ENTRIES \
	E(P, GetWindowDC, (P a), (a)) \
	E(P, GetDC, (P a), (a)) \
	E(I, ReleaseDC, (P a, P b), (a, b)) \
	E(I, GetUpdateRect, (P a, P b, I c), (a, b, c)) \
	E(I, GetUpdateRgn, (P a, P b, I c), (a, b, c)) \
	E(P, SendMessage, (P a, I b, P c, P d), (a, b, c, d)) \
	E(I, PostMessageA, (P a, I b, I c, I d), (a, b, c, d)) \
	E(I, BeginPaint, (P a, P b), (a, b)) \
	E(I, EndPaint, (P a, P b), (a, b)) \
	E(short, GetAsyncKeyState, (I a), (a)) \
	E(P, GetParent, (P a), (a)) \
	E(I, ScreenToClient, (P a, P b), (a, b)) \
	E(I, ClientToScreen, (P a, P b), (a, b)) \
	E(I, DrawText, (P a, P b, I c, P d, I e), (a, b, c, d, e)) \
	E(I, GetWindowRect, (P a, P b), (a, b)) \
	E(I, GetClientRect, (P a, P b), (a, b)) \
	E(I, DrawFocusRect, (P a, P b), (a, b)) \
	E(I, SetWindowLong, (P a, I b, I c), (a, b, c)) \
	E(I, GetWindowLong, (P a, I b), (a, b)) \
	E(I, FillRect, (P a, P b, P c), (a, b, c)) \
	E(P, SetWindowsHookEx, (I a, P b, P c, I d), (a, b, c, d)) \
	E(I, UnhookWindowsHookEx, (P a), (a)) \
	E(I, CallNextHookEx, (P a, I b, P c, P d), (a, b, c, d)) \
	E(I, GetClassName, (P a, P b, I c), (a, b, c)) \
	E(P, LoadBitmap, (P a, P b), (a, b)) \
	E(P, LoadImage, (P a, P b, I c, I d, I e, I f), (a, b, c, d, e, f)) \
	E(P, CreateCompatibleDC, (P a), (a)) \
	E(P, CreateDC, (P a, P b, P c, P d), (a, b, c, d)) \
	E(I, DeleteDC, (P a), (a)) \
	E(P, CreateFontIndirect, (P a), (a)) \
	E(P, CreateHatchBrush, (I a, I b), (a, b)) \
	E(P, CreatePatternBrush, (P a), (a)) \
	E(P, CreateSolidBrush, (I a), (a)) \
	E(P, CreatePen, (I a, I b, I c), (a, b, c)) \
	E(P, GetStockObject, (I a), (a)) \
	E(P, SelectObject, (P a, P b), (a, b)) \
	E(I, DeleteObject, (P a), (a)) \
	E(P, GetObject, (P a, I b, P c), (a, b, c)) \
	E(P, CreateBitmap, (I a, I b, I c, I d, P e), (a, b, c, d, e)) \
	E(P, CreateCompatibleBitmap, (P a, I b, I c), (a, b, c)) \
	E(P, CreateDIBSection, (P a, P b, I c, P d, P e, I f), (a, b, c, d, e, f)) \
	E(P, CreateDIBitmap, (P a, P b, I c, P d, P e, I f), (a, b, c, d, e, f)) \
	E(I, BitBlt, (P a, I b, I c, I d, I e, P f, I g, I h, I i), (a, b, c, d, e, f, g, h, i)) \
	E(I, StretchBlt, (P a, I b, I c, I d, I e, P f, I g, I h, I i, I j, I k), (a, b, c, d, e, f, g, h, i, j, k)) \
	E(I, PlgBlt, (P a, P b, P c, I d, I e, I f, I g, P h, I i, I j), (a, b, c, d, e, f, g, h, i, j)) \
	E(I, GetBkColor, (P a), (a)) \
	E(I, SetBkColor, (P a, I b), (a, b)) \
	E(I, GetBkMode, (P a), (a)) \
	E(I, SetBkMode, (P a, I b), (a, b)) \
	E(I, GetTextColor, (P a), (a)) \
	E(I, SetTextColor, (P a, I b), (a, b)) \
	E(I, SetBrushOrgEx, (P a, I b, I c, I d), (a, b, c, d)) \
	E(I, GetWindowOrgEx, (P a, P b), (a, b)) \
	E(I, SetWindowOrgEx, (P a, I b, I c, P d), (a, b, c, d)) \
	E(I, GetClipRgn, (P a, P b), (a, b)) \
	E(I, SelectClipRgn, (P a, P b), (a, b)) \
	E(I, ExtSelectClipRgn, (P a, P b, I c), (a, b, c)) \
	E(I, OffsetClipRgn, (P a, I b, I c), (a, b, c)) \
	E(I, FillRgn, (P a, P b, P c), (a, b, c)) \
	E(I, Rectangle, (P a, I b, I c, I d, I e), (a, b, c, d, e)) \
	E(P, CreateRectRgn, (I a, I b, I c, I d), (a, b, c, d)) \
	E(I, CombineRgn, (P a, P b, P c, I d), (a, b, c, d)) \
	E(I, GetRgnBox, (P a, P b), (a, b)) \
	E(I, OffsetRgn, (P a, I b, I c), (a, b, c)) \
	E(I, RectInRegion, (P a, P b), (a, b)) \
	E(I, GetTextExtentPoint32, (P a, P b, I c, P d), (a, b, c, d)) \
	E(I, TextOut, (P a, I b, I c, P d, I e), (a, b, c, d, e)) \
	E(I, SetGraphicsMode, (P a, I b), (a, b)) \
	E(I, GetWorldTransform, (P a, P b), (a, b)) \
	E(I, SetWorldTransform, (P a, P b), (a, b)) \
	E(I, IsAppThemed, (void), ()) \
	E(P, OpenThemeData, (P a, P b), (a, b)) \
	E(I, CloseThemeData, (P a), (a)) \
	E(I, DrawThemeBackground, (P a, P b, I c, I d, P e, P f), (a, b, c, d, e, f)) \
	E(I, DrawThemeBackgroundEx, (P a, P b, I c, I d, P e, P f), (a, b, c, d, e, f)) \
	E(I, DrawThemeParentBackground, (P a, P b, P c), (a, b, c)) \
	E(I, DrawThemeText, (P a, P b, I c, I d, P e, I f, I g, I h, P i), (a, b, c, d, e, f, g, h, i)) \
	E(I, GetThemeColor, (P a, I b, I c, I d, P e), (a, b, c, d, e)) \
	E(I, GetThemeMargins, (P a, P b, I c, I d, I e, P f, P g), (a, b, c, d, e, f, g)) \
	E(I, GetThemeMetric, (P a, P b, I c, I d, I e, P f), (a, b, c, d, e, f)) \
	E(I, GetThemeEnumValue, (P a, I b, I c, I d, P e), (a, b, c, d, e)) \
	E(I, GetThemeFilename, (P a, I b, I c, I d, P e, I f), (a, b, c, d, e, f)) \
	E(I, GetCurrentThemeName, (P a, I b, P c, I d, P e, I f), (a, b, c, d, e, f)) \
	E(P, CreateActCtx, (P a), (a)) \
	E(I, ActivateActCtx, (P a, P b), (a, b)) \
	E(I, DeactivateActCtx, (I a, P b), (a, b)) \
	E(P, LoadLibrary, (P a), (a)) \
	E(I, FreeLibrary, (P a), (a)) \
	E(I, ImageList_Draw, (P a, I b, P c, I d, I e, I f), (a, b, c, d, e, f))

#define E(ret, name, params, args) static ret (*p_##name) params;
ENTRIES
#undef E
static P (*p_ChildWindowFromPoint)(P, I, I);

static int booted;
void standin_set(const char *name, void *fn);

/* Loads WindowsStandIn.dll from this file's folder into the running Mono and calls
 * WindowsStandIn.Host.Install(standin_set), which hands every entry point back through it. */
static void boot(void)
{
	if (booted) return;
	booted = 1;
	void *(*domain_get)(void) = dlsym(RTLD_DEFAULT, "mono_domain_get");
	void *(*open)(void *, const char *) = dlsym(RTLD_DEFAULT, "mono_domain_assembly_open");
	void *(*image)(void *) = dlsym(RTLD_DEFAULT, "mono_assembly_get_image");
	void *(*klass)(void *, const char *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_from_name");
	void *(*method)(void *, const char *, int) = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
	void *(*invoke)(void *, void *, void **, void **) = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
	Dl_info info;
	dladdr((void *)boot, &info);
	char path[4096];
	strncpy(path, info.dli_fname, sizeof(path) - 32);
	path[sizeof(path) - 32] = 0;
	char *slash = strrchr(path, '/');
	strcpy(slash ? slash + 1 : path, "WindowsStandIn.dll");
	void *img = image(open(domain_get(), path));
	void *set = (void *)standin_set;
	void *args[1] = { &set };
	invoke(method(klass(img, "WindowsStandIn", "Host"), "Install", 1), NULL, args, NULL);
}

#define E(ret, name, params, args) ret name params { boot(); return p_##name args; }
ENTRIES
#undef E
P ChildWindowFromPoint(P a, POINTAPI b) { boot(); return p_ChildWindowFromPoint(a, b.x, b.y); }

void standin_set(const char *name, void *fn)
{
#define E(ret, entry, params, args) if (!strcmp(name, #entry)) { p_##entry = fn; return; }
	ENTRIES
#undef E
	if (!strcmp(name, "ChildWindowFromPoint")) p_ChildWindowFromPoint = fn;
}
