/* Stand-in for Windows' user32.dll on Linux, built as libuser32.so beside SkypeSedator.exe, where
 * Mono finds it for "user32.dll". It does the work of the calls that NativeMethods declares on the
 * X server: top-level windows are the root window's children, a window's process is its
 * _NET_WM_PID, its class name the class part of WM_CLASS, its text WM_NAME, WS_VISIBLE means mapped,
 * rcWindow is its place on the root window, and a WM_SYSCOMMAND SC_CLOSE is a WM_DELETE_WINDOW
 * request, as a window manager sends for a close. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <string.h>

#define WM_SYSCOMMAND 0x0112
#define SC_CLOSE 0xF060
#define WS_VISIBLE 0x10000000

typedef struct { int left, top, right, bottom; } RECT;
typedef struct {
    unsigned int cbSize;
    RECT rcWindow, rcClient;
    unsigned int dwStyle, dwExStyle, dwWindowStatus, cxWindowBorders, cyWindowBorders;
    unsigned short atomWindowType, wCreatorVersion;
} WINDOWINFO;

static Display *display;
static XErrorHandler previousErrorHandler;

/* A window that is gone by the time it is asked about fails the call instead of ending the process. */
static int onError( Display *errorDisplay, XErrorEvent *error )
{
    return errorDisplay == display || !previousErrorHandler ? 0 : previousErrorHandler( errorDisplay, error );
}

static Display *getDisplay( void )
{
    if ( !display && ( display = XOpenDisplay( NULL ) ) )
    {
        previousErrorHandler = XSetErrorHandler( onError );
    }
    return display;
}

int EnumWindows( int ( *enumFunc )( void *, void * ), void *lParam )
{
    Window root, parent, *children;
    unsigned int count, i;
    if ( !getDisplay() || !XQueryTree( display, DefaultRootWindow( display ), &root, &parent, &children, &count ) )
    {
        return 0;
    }
    for ( i = 0; i < count && enumFunc( (void *)children[i], lParam ); ++i )
    {
    }
    if ( children )
    {
        XFree( children );
    }
    return 1;
}

/* X knows no threads: the process id stands for the thread id too. */
unsigned int GetWindowThreadProcessId( void *hWnd, int *processId )
{
    Atom type;
    int format;
    unsigned long count, after;
    unsigned char *data = NULL;
    *processId = 0;
    if ( getDisplay() && XGetWindowProperty( display, (Window)hWnd, XInternAtom( display, "_NET_WM_PID", False ), 0, 1,
                                             False, XA_CARDINAL, &type, &format, &count, &after, &data ) == Success
         && data && count == 1 )
    {
        *processId = (int)*(unsigned long *)data;
    }
    if ( data )
    {
        XFree( data );
    }
    return (unsigned int)*processId;
}

static int copyText( const char *text, char *buffer, int size )
{
    if ( size <= 0 )
    {
        return 0;
    }
    strncpy( buffer, text ? text : "", size - 1 );
    buffer[size - 1] = '\0';
    return (int)strlen( buffer );
}

int GetWindowText( void *hWnd, char *buffer, int size )
{
    char *name = NULL;
    int length;
    if ( getDisplay() )
    {
        XFetchName( display, (Window)hWnd, &name );
    }
    length = copyText( name, buffer, size );
    if ( name )
    {
        XFree( name );
    }
    return length;
}

int GetClassName( void *hWnd, char *buffer, int size )
{
    XClassHint hint = { NULL, NULL };
    int length;
    if ( getDisplay() )
    {
        XGetClassHint( display, (Window)hWnd, &hint );
    }
    length = copyText( hint.res_class, buffer, size );
    if ( hint.res_name )
    {
        XFree( hint.res_name );
    }
    if ( hint.res_class )
    {
        XFree( hint.res_class );
    }
    return length;
}

int GetWindowInfo( void *hWnd, WINDOWINFO *info )
{
    XWindowAttributes attributes;
    memset( info, 0, sizeof( *info ) );
    info->cbSize = sizeof( *info );
    if ( !getDisplay() || !XGetWindowAttributes( display, (Window)hWnd, &attributes ) )
    {
        return 0;
    }
    /* A top-level window's x and y are its outer corner on the root window. */
    info->rcWindow.left = attributes.x;
    info->rcWindow.top = attributes.y;
    info->rcWindow.right = attributes.x + attributes.width + 2 * attributes.border_width;
    info->rcWindow.bottom = attributes.y + attributes.height + 2 * attributes.border_width;
    info->dwStyle = attributes.map_state != IsUnmapped ? WS_VISIBLE : 0;
    return 1;
}

int PostMessage( void *hWnd, int message, int wParam, int lParam )
{
    XEvent event;
    if ( message != WM_SYSCOMMAND || wParam != SC_CLOSE || !getDisplay() )
    {
        return 0;
    }
    memset( &event, 0, sizeof( event ) );
    event.xclient.type = ClientMessage;
    event.xclient.window = (Window)hWnd;
    event.xclient.message_type = XInternAtom( display, "WM_PROTOCOLS", False );
    event.xclient.format = 32;
    event.xclient.data.l[0] = (long)XInternAtom( display, "WM_DELETE_WINDOW", False );
    event.xclient.data.l[1] = CurrentTime;
    if ( !XSendEvent( display, (Window)hWnd, False, NoEventMask, &event ) )
    {
        return 0;
    }
    XSync( display, False );
    return 1;
}
