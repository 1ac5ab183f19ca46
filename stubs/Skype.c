/* Stand-in for the Skype client, a host program that is not rebuilt here. Built as an executable
 * named Skype, it shows its main window (class tSkMainForm) and its home window (THomeForm) when it
 * starts and hides either when asked to close, as Skype closes to its tray. SIGUSR1 creates its
 * options dialog (TOptionsForm) at 100,120, 500 by 300; the next SIGUSR1 or a close request destroys
 * it. Each window carries _NET_WM_PID. Any arguments are taken; SIGTERM ends it. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <signal.h>
#include <string.h>
#include <sys/select.h>
#include <unistd.h>

static volatile sig_atomic_t optionsSignalCount;
static Display *display;
static Atom deleteWindowAtom;

static void onOptionsSignal( int signalNumber )
{
    ++optionsSignalCount;
}

static Window createWindow( char *className, const char *title, int x, int y, int width, int height )
{
    long processId = getpid();
    XClassHint hint = { "Skype", className };
    Window window = XCreateSimpleWindow( display, DefaultRootWindow( display ), x, y, width, height, 0,
                                         BlackPixel( display, 0 ), WhitePixel( display, 0 ) );
    XStoreName( display, window, title );
    XSetClassHint( display, window, &hint );
    XChangeProperty( display, window, XInternAtom( display, "_NET_WM_PID", False ), XA_CARDINAL, 32,
                     PropModeReplace, (unsigned char *)&processId, 1 );
    XSetWMProtocols( display, window, &deleteWindowAtom, 1 );
    XSelectInput( display, window, ExposureMask );
    XMapWindow( display, window );
    return window;
}

int main( int argc, char **argv )
{
    Window optionsWindow = None;
    XEvent event;
    char *title;
    int handledSignalCount = 0;
    struct sigaction action;

    /* No SA_RESTART, so that a signal wakes the select below at once. */
    memset( &action, 0, sizeof( action ) );
    action.sa_handler = onOptionsSignal;
    sigaction( SIGUSR1, &action, NULL );
    if ( !( display = XOpenDisplay( NULL ) ) )
    {
        return 1;
    }
    deleteWindowAtom = XInternAtom( display, "WM_DELETE_WINDOW", False );
    createWindow( "tSkMainForm", "Skype", 40, 40, 400, 300 );
    createWindow( "THomeForm", "Skype Home", 480, 40, 300, 300 );
    for ( ;; )
    {
        for ( ; handledSignalCount != optionsSignalCount; ++handledSignalCount )
        {
            if ( optionsWindow == None )
            {
                optionsWindow = createWindow( "TOptionsForm", "Options", 100, 120, 500, 300 );
            }
            else
            {
                XDestroyWindow( display, optionsWindow );
                optionsWindow = None;
            }
        }
        XFlush( display );
        while ( XPending( display ) )
        {
            XNextEvent( display, &event );
            if ( event.type == Expose && XFetchName( display, event.xexpose.window, &title ) )
            {
                XDrawString( display, event.xexpose.window, DefaultGC( display, 0 ), 10, 20, title, strlen( title ) );
                XFree( title );
            }
            else if ( event.type == ClientMessage && (Atom)event.xclient.data.l[0] == deleteWindowAtom )
            {
                if ( event.xclient.window == optionsWindow )
                {
                    XDestroyWindow( display, optionsWindow );
                    optionsWindow = None;
                }
                else
                {
                    XUnmapWindow( display, event.xclient.window );
                }
            }
        }
        fd_set readable;
        struct timeval timeout = { 0, 100000 };
        FD_ZERO( &readable );
        FD_SET( ConnectionNumber( display ), &readable );
        select( ConnectionNumber( display ) + 1, &readable, NULL, NULL, &timeout );
    }
}
