/*
 * Watches the chat client's top-level windows on a polling timer and reacts to what it sees.
 * Choosing how the process is found must come first: either by name on each poll, or by starting
 * the command given in the arguments. Each timer pass lists the windows of that process and
 * records the main, home and options windows by class name. It then reports the main window
 * through a callback and an event, opens or closes the helper panel beside the options window, and
 * posts close commands while the home window shows. install and the static registry helpers manage
 * this program's Run key entry, which the options panel also edits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;

namespace SkypeSedator
{
    public class SkypeObserver
    {
        /// <summary>
        /// Set by the search-method step or by the second constructor; called on every poll to get
        /// the process to watch.
        /// </summary>
        private GetProcessDelegate _getProcessDelegate;
        /// <summary>
        /// Set by startObserving and cleared by stopObserving; read through a local copy in
        /// handleMainWindowFound.
        /// </summary>
        private Action<IntPtr> _onMainWindowFoundAction;
        /// <summary>
        /// One-shot timer that re-arms itself after each pass; null means polling has stopped, and
        /// stopping and re-arming both go under lock(this).
        /// </summary>
        private System.Threading.Timer _aTimer;
        /// <summary>
        /// The panel shown while the options window is open; null when none is shown.
        /// </summary>
        private OptionsForm _optionsForm;
        public MainForm _mainForm;

        private string[] _args;

        /// <summary>
        /// Snapshot of one top-level window from the latest pass; a zero handle marks it as not
        /// found.
        /// </summary>
        class WindowInfo
        {
			public IntPtr WindowHandle;
			public NativeMethods.WINDOWINFO NativeWindowInfo;
            public string ClassName;
            public string Text;
	 
	        /// <summary>
	        /// Only the handle is reset; the other fields keep stale data, which isVisible and
	        /// isEmpty ignore because they check the handle first.
	        /// </summary>
	        public void clear()
	        {
		        WindowHandle = IntPtr.Zero;
	        }

            public bool isVisible()
            {
                if ( WindowHandle == IntPtr.Zero )
                {
                    return false;
                }
                // Uses the style bits captured at the last pass, so a window shown or hidden since
                // then is reported as it was.
                return (NativeWindowInfo.dwStyle & (uint)NativeMethods.WindowStyles.WS_VISIBLE) != 0;
            }

            public void update( IntPtr windowHandle, NativeMethods.WINDOWINFO nativeWindowInfo, string className, string text )
            {
                WindowHandle = windowHandle;
                NativeWindowInfo = nativeWindowInfo;
                ClassName = className;
                Text = text;
            }

	        public bool postCloseCommand()
	        {
		        if ( !isVisible() )
		        {
			        return false;
		        }
		        // Posted, not sent, so the call returns at once without waiting for the window to
		        // handle the close.
		        NativeMethods.PostMessage( WindowHandle, (int)NativeMethods.WM.SYSCOMMAND, (int)NativeMethods.MenuSysCommand.SC_CLOSE, 0 );
		        return true;
	        }

	        public bool isEmpty()
	        {
		        return WindowHandle == IntPtr.Zero;
	        }
        }
        /// <summary>
        /// Filled by analyseWindows on the timer thread and read by the wait and close methods.
        /// </summary>
        WindowInfo _mainWindowInfo = new WindowInfo();
        WindowInfo _skypeHomeWindowInfo = new WindowInfo();

        WindowInfo _optionsWindow = new WindowInfo();

        /// <summary>
        /// Set on every pass that reaches the handlers, found or not, and on errors; being
        /// auto-reset, it releases one waiting call per Set.
        /// </summary>
        AutoResetEvent _skypeMainWindowFoundEvent = new AutoResetEvent( false );

        public SkypeObserver(string[] args)
        {
            _args = args;
            // The main form starts at once, so status text can be shown before any search.
            _mainForm = new MainForm();
            _mainForm.startRunning();
        }

        /// <summary>
        /// Takes the process source directly; no arguments or main form are set, so members that
        /// read them need the other constructor.
        /// </summary>
        public SkypeObserver(GetProcessDelegate getProcessDelegate)
        {
            _getProcessDelegate = getProcessDelegate;
        }

        static Process getSkypeProcess()
        {
            // Takes the first process with the fixed name, or null when none runs, so the next
            // poll simply tries again.
            Process[] processes = Process.GetProcessesByName( "Skype" );
            if ( processes.Length > 0 )
            {
                return processes[0];
            }
            return null;
        }

        /// <summary>
        /// Returns false only when an argument names a program whose file name differs from the
        /// fixed process name; then nothing is started. With no arguments, the process is searched
        /// for by name on each poll.
        /// </summary>
        public bool determineSkypeProcessSearchMethod()
        {
            StringBuilder sb = new StringBuilder();

            //no args: search for skype process to sedate
            if ( _args.Length == 0 )
            {
                sb.AppendLine("SkypeSedator is looking for Skype process ...");
                sb.AppendLine();
                sb.AppendLine("Start Skype if you haven't allready or quit SkypeSedator");
                _mainForm.DisplayText(sb.ToString());
                _getProcessDelegate = getSkypeProcess;
                return true;
            }

            // Everything after the first argument is passed on as the client's arguments, joined
            // with single spaces; one that holds a space is quoted so that it stays one argument.
            string commandArguments = string.Join( " ", _args.Skip( 1 ).Select( argument => argument.Contains( " " ) ? '"' + argument + '"' : argument ) );

            Process aNewSkypeProcess = new Process();
            aNewSkypeProcess.StartInfo.FileName = _args[0];
            // For arguments {C:\d\app.exe, a b, c} the file is the first one and the argument
            // string becomes "a b" c.
            aNewSkypeProcess.StartInfo.Arguments = commandArguments;

            // The comparison is case-sensitive and ignores folder and extension: C:\d\Name.exe
            // gives Name.
            if ( Path.GetFileNameWithoutExtension( aNewSkypeProcess.StartInfo.FileName ) != "Skype" ) 
            {
                sb.AppendFormat("SkypeSedator Will not execute command line \"{0}\" {1}", aNewSkypeProcess.StartInfo.FileName, aNewSkypeProcess.StartInfo.Arguments);
                sb.AppendLine();
                sb.AppendLine("because this command line will not directly create a skype process of which an Process Id can be found.");
                MessageBox.Show(sb.ToString(), "SkypeSedator", MessageBoxButtons.OK);
                return false;
            }
            
            //Start a new Skype process, and look for it using the returned Id.
            aNewSkypeProcess.Start();
            // Every poll gets this same Process object, so once it exits the check in
            // analyseWindows throws and polling ends instead of moving to another instance.
            _getProcessDelegate = delegate() { return aNewSkypeProcess; };

            sb.AppendFormat("SkypeSedator executed \"{0}\" {1}", aNewSkypeProcess.StartInfo.FileName, aNewSkypeProcess.StartInfo.Arguments);
            sb.AppendLine();
            sb.AppendLine();
            sb.AppendFormat("Looking for created Skype process {0} ...", aNewSkypeProcess.Id);
            sb.AppendLine();
            _mainForm.DisplayText(sb.ToString());
            return true;
        }


        /// <summary>
        /// Builds one line per process, name then executable path, and shows them sorted.
        /// </summary>
        public static void listAllProcessToMessageBox()
        {
            Process[] processlist = System.Diagnostics.Process.GetProcesses();

            StringBuilder availableProcessNames = new StringBuilder();
            availableProcessNames.AppendLine("Available process names are:");

            SortedSet<string> sortedProcessList = new SortedSet<string>();
            string fileName;
            foreach( Process aProcess in processlist )
            {
                fileName = "";
                try 
	            {	        
		            // Reading the main module can throw for processes this one may not inspect;
		            // those keep an empty path.
		            fileName = aProcess.MainModule.FileName;
	            }
	            catch
	            {
	            }

                // The set drops repeats, so several instances of one program at the same path show
                // as one line.
                sortedProcessList.Add( aProcess.ProcessName + " " + fileName );
            }
            foreach (string processName in sortedProcessList)
            {
                availableProcessNames.AppendLine(processName);
            }

            MessageBox.Show(availableProcessNames.ToString(), "Available Process Names");
        }


        public void startObserving( Action<IntPtr> onMainWindowFound )
        {
            _onMainWindowFoundAction = onMainWindowFound;
            // Closing the main form stops polling; each call of this overload adds another such
            // handler.
            _mainForm.Closed += ( sender, e ) => { stopObserving(); };

            startObserving();
        }

        public void startObserving()
        {
            // Created unarmed, then fired once at once; with an infinite period each pass re-arms
            // the timer itself, so passes never overlap.
            _aTimer = new System.Threading.Timer(onPollTimer);
            _aTimer.Change(0, Timeout.Infinite);
        }

        /// <summary>
        /// Ask this Observer to stop observing.
        /// </summary>
        public void stopObserving()
        {
            // Cleared before taking the lock, so a pass already running may skip the callback; the
            // copy in handleMainWindowFound keeps a concurrent clear from causing a call on null.
            _onMainWindowFoundAction = null;
            // Pairs with the re-arm in onPollTimer, so a pass that finishes after this cannot
            // start the timer again.
            lock ( this )
            {
                if ( _aTimer != null )
                {
                    _aTimer.Change( Timeout.Infinite, Timeout.Infinite );
                    _aTimer = null;
                }
            }
        }

        public IntPtr waitForSkypeMainWindow( int timeout )
        {
            // Returns after the next pass or on timeout, whichever comes first; the handle is zero
            // if the main window was not found.
            _skypeMainWindowFoundEvent.WaitOne( timeout );
            return _mainWindowInfo.WindowHandle;
        }

        void analyseWindows()
        {
            // Cleared first, so a window that has gone since the last pass reads as empty.
            _mainWindowInfo.clear();
            _skypeHomeWindowInfo.clear();
            _optionsWindow.clear();


		    Logger.log( "searching skype windows ==============" );

            Process skypeProcess = _getProcessDelegate();
            // This early return skips both handlers, so on this pass the event is not set and the
            // panel is left as it was.
            if ( skypeProcess == null )
            {
                return;
            }

            // The result is discarded: this throws ArgumentException once the process has exited,
            // and onPollTimer catches it.
            Process.GetProcessById( skypeProcess.Id );

            IntPtr aWindowHandle;
            int aProcessId;
            string windowText;
            NativeMethods.WINDOWINFO nativeWindowInfo;
            string className;

            IntPtr[] openWindows = NativeMethods.GetToplevelWindows();
            for( int iWindow = 0; iWindow < openWindows.Length; ++iWindow )
            {
                aWindowHandle = openWindows[ iWindow ];

                // A top-level window is examined only if its owning process id matches the watched
                // one.
                NativeMethods.GetWindowThreadProcessId( aWindowHandle, out aProcessId );
                if ( aProcessId == skypeProcess.Id )
                {
                    windowText = NativeMethods.GetWindowText( aWindowHandle );
                    NativeMethods.GetWindowInfo( aWindowHandle, out nativeWindowInfo );
                    className = NativeMethods.GetClassName( aWindowHandle );
				    Logger.log( string.Format( "{0}, {1}: {2}", DateTime.Now, className, windowText ) );

                    // The window class decides the role; if several windows share a class, the
                    // last one listed is kept.
                    if ( className == "tSkMainForm" )
                    {
                        _mainWindowInfo.update( aWindowHandle, nativeWindowInfo, className, windowText );
                    }
                    else if ( className == "THomeForm" )
                    {
                        _skypeHomeWindowInfo.update( aWindowHandle, nativeWindowInfo, className, windowText );
                    }
                    else if ( className == "TOptionsForm" )
                    {
                        _optionsWindow.update( aWindowHandle, nativeWindowInfo, className, windowText );
                    }
                }
            }

            // The main window is handled first, so the event and callback run before the panel may
            // be opened.
            handleMainWindowFound( _mainWindowInfo );

            handleOptionsWindowFound( _optionsWindow );
        }

        void handleMainWindowFound( WindowInfo mainWindowInfo )
        {
            // Set before the empty check, so waiters wake on each pass even when nothing was
            // found.
            _skypeMainWindowFoundEvent.Set();
            if ( mainWindowInfo == null || mainWindowInfo.isEmpty() )
            {
                return;
            }

            Action<IntPtr> onMainWindowFoundAction = _onMainWindowFoundAction;
            if ( onMainWindowFoundAction != null )
            {
                onMainWindowFoundAction( mainWindowInfo.WindowHandle );
            }
        }

        /// <summary>
        /// Opens one panel per appearance of the options window: it is created on the first pass
        /// the window is seen, left alone while the window stays, and closed on the first pass the
        /// window is gone. Its position comes from the window rectangle at creation and does not
        /// follow later moves.
        /// </summary>
        void handleOptionsWindowFound( WindowInfo optionsWindowInfo )
        {
            if ( optionsWindowInfo.isEmpty() )
            {
                if ( _optionsForm != null )
                {
                    _optionsForm.Close();
                    _optionsForm = null;
                }
                return;
            }

            if ( _optionsForm != null )
            {
                return;
            }


            _optionsForm = new OptionsForm( optionsWindowInfo.NativeWindowInfo.rcWindow );
            _optionsForm.startRunning();
        }



        void closeSkypeHomeWindow()
        {
            // The main window is closed only when the home window was visible and got its close
            // command; a hidden or missing home window leaves both alone.
            if ( _skypeHomeWindowInfo.postCloseCommand() )
            {
                _mainWindowInfo.postCloseCommand();
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread; one pass does analysis, closing and re-arming in that
        /// order within a single callback.
        /// </summary>
        void onPollTimer( object stateArgument )
        {
            try
            {
                analyseWindows();

                closeSkypeHomeWindow();


                // The timer is re-armed only after a full pass succeeds, and only while observing;
                // any exception ends polling, because the catch blocks never call Change again.
                lock ( this )
                {
                    if ( _aTimer != null )
                    {
                        _aTimer.Change( 500, Timeout.Infinite );
                    }
                }

                Logger.log( DateTime.Now );
            }
            catch ( ArgumentException )
            {
                // Exit of the watched process ends up here: waiting callers are woken, and without
                // a re-arm polling stops.
                handleMainWindowFound( null );
            }
            catch ( Exception ex )
            {
                // Any other failure is shown to the user, then handled the same way.
                MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace, "SkypeSedator Unhandled Exception");
                handleMainWindowFound( null );
            }

        }

        /// <summary>
        /// Has three outcomes. If the client is registered and has its own Run value, this
        /// program's value is added after asking when absent, or else rewritten with the new path
        /// while its options are kept. If not, an existing value is removed after asking. Nothing
        /// changes when neither entry exists.
        /// </summary>
        public void install()
        {
            string skypePath = getSkypePath();
            string skypeSedatorCommandValueName;
            using ( RegistryKey autoStartKey = getAutoStartKey( out skypeSedatorCommandValueName ) )
            {
                string autoStartSkypeValue = autoStartKey.GetValue( "Skype" ) as string;

                string skypeSedatorCommandValue = getGeneratedSkypeSedatorCommandValue();
                string currentSkypeSedatorCommandValue = autoStartKey.GetValue( skypeSedatorCommandValueName ) as string;

                StringBuilder message = new StringBuilder();
            
                if ( skypePath != null  &&  autoStartSkypeValue != null )
                {
                    if ( currentSkypeSedatorCommandValue == null )
                    {
                        message = new StringBuilder();
                        message.AppendLine( "Skype is set to start with Windows." );
                        message.AppendLine();
                        message.AppendLine( "OK to install SkypeSedator to start with Windows? (recommended)" );

                        if ( _mainForm.ShowMessageBox( message.ToString(), MessageBoxButtons.OKCancel ) == DialogResult.OK )
                        {
                            autoStartKey.SetValue( skypeSedatorCommandValueName, skypeSedatorCommandValue );
                        }
                        return;
                    }

                    //Keep any existing extra options only change the first program path to our SkypeSedator path
                    string extraOptions = string.Empty;
                    // The quoted form is tried first; otherwise .exe would match and the closing
                    // quote would be kept as part of the options.
                    string[] checkForString = {".exe\"", ".exe" };
                    int endPos;
                    foreach( string search in checkForString )
                    {
                        endPos = currentSkypeSedatorCommandValue.IndexOf(search);
                        if ( endPos >= 0 )
                        {
                            // Skips the search text, so for "C:\x.exe" -n the options are " -n", space
                            // included; a value with nothing after the path keeps no options.
                            endPos += search.Length; //add trailing characters to get to the extra options (if any)
                            if ( endPos > currentSkypeSedatorCommandValue.Length )
                            {
                                break;
                            }
                            extraOptions = currentSkypeSedatorCommandValue.Substring( endPos );
                            break;
                        }
                    }
                
                    // For the command "C:\b\App.exe" and kept options " -n", the value becomes
                    // "C:\b\App.exe" -n; with no .exe found, only the generated command is stored.
                    autoStartKey.SetValue( skypeSedatorCommandValueName, skypeSedatorCommandValue + extraOptions );
                    return;
                }

                //Skype has been removed from startup
                if ( currentSkypeSedatorCommandValue != null )
                {
                    message = new StringBuilder();
                    message.AppendLine( "SkypeSedator is set to start with Windows." );
                    message.AppendLine( "However, Skype is not set to start with Windows. (See Skype Options)" );
                    message.AppendLine();
                    message.AppendLine( "OK to disable SkypeSedator to start with Windows? (recommended)" );

                    if ( _mainForm.ShowMessageBox( message.ToString(), MessageBoxButtons.OKCancel ) == DialogResult.OK )
                    {
                        autoStartKey.DeleteValue( skypeSedatorCommandValueName );
                    }
                }
            }
        }

        public static string getGeneratedSkypeSedatorCommandValue()
        {
            string fileNameWithVsHost = Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;    
            // For C:\b\App.vshost.exe the result is C:\b\App.exe, which is then wrapped in double
            // quotes.
            string fileName = fileNameWithVsHost.Replace( ".vshost", "" );  //when determining Skype from registry, we probably will need to run the 'real' executable. 
            string skypeSedatorCommandValue = '"' + fileName + '"';
            return skypeSedatorCommandValue;
        }

        public static RegistryKey getAutoStartKey( out string aSkypeSedatorCommandValueName )
        {
            // Opened writable on each call; the caller owns the returned key, and install disposes
            // it with using.
            RegistryKey autoStart = Registry.CurrentUser.OpenSubKey( @"Software\Microsoft\Windows\CurrentVersion\Run", RegistryKeyPermissionCheck.ReadWriteSubTree );
            // The value name is the assembly's simple name, the text before the first comma of its
            // full name.
            aSkypeSedatorCommandValueName = Assembly.GetExecutingAssembly().FullName.Split(new char[] { ',' })[0];
            return autoStart;
        }

        static string getSkypePath()
        {
            using ( RegistryKey skypeRegKey = Registry.ClassesRoot.OpenSubKey( @"skype\shell\open\command" ) )
            {
                // Without the open command the client counts as not registered.
                if ( skypeRegKey == null )
                {
                    return null;
                }
                object skypePathObject = skypeRegKey.GetValue("");
                // The path is the text inside the first pair of double quotes: for "C:\a\b.exe"
                // "%1" the split yields an empty string, then C:\a\b.exe, which is taken.
                string skypePath = skypePathObject.ToString().Split( new char[]{ '"' } )[1];
                return skypePath;
            }
        }

        public void stop()
        {
            // Polling stops before the main form is shut down.
            stopObserving();
            _mainForm.stopRunning();
        }
    }
}
