/* Stand-in for the two user32.dll calls that SubReader imports (ReleaseCapture, SendMessage), for Mono on
   X11, where there is no user32. Built as libuser32.so beside SubtitlesReader.exe, where Mono finds it for
   "user32.dll". It holds only the caption drag: the window follows the pointer while the left button is down. */
#include <unistd.h>
#include <X11/Xlib.h>

#define WM_NCLBUTTONDOWN 0xA1
#define HT_CAPTION 2

int ReleaseCapture(void)
{
	return 1;
}

int SendMessage(void *hWnd, int Msg, int wParam, int lParam)
{
	Display *display;
	Window window = (Window)hWnd, root, parent, child, *children;
	unsigned int count, mask;
	int startX, startY, x, y, winX, winY;
	XWindowAttributes attributes;

	if (Msg != WM_NCLBUTTONDOWN || wParam != HT_CAPTION || !(display = XOpenDisplay(NULL)))
		return 0;
	/* The top-level window is the child of the root that holds hWnd. */
	while (XQueryTree(display, window, &root, &parent, &children, &count)) {
		if (children)
			XFree(children);
		if (parent == root)
			break;
		window = parent;
	}
	XGetWindowAttributes(display, window, &attributes);
	XQueryPointer(display, root, &root, &child, &startX, &startY, &winX, &winY, &mask);
	while (mask & Button1Mask) {
		usleep(10000);
		XQueryPointer(display, root, &root, &child, &x, &y, &winX, &winY, &mask);
		XMoveWindow(display, window, attributes.x + x - startX, attributes.y + y - startY);
		XFlush(display);
	}
	XCloseDisplay(display);
	return 0;
}
