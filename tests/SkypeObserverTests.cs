/*
 * These tests drive SkypeObserver and OptionsForm against a Skype executable in the test output
 * directory. They find its windows through NativeMethods and poll with waitUntil until each
 * expected state appears. The tests share Skype processes, the Run key and the desktop's window
 * list, so parallel runs are turned off, and Dispose stops the recorded observers and kills every
 * Skype process after each test. Observers take their Skype process either from
 * determineSkypeProcessSearchMethod or from a Func<Process> given to the constructor, and then
 * startObserving.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace SkypeSedator.Tests
{
    /// <summary>
    /// What the program does, run with the Skype and user32 stand-ins of stubs/ on Xvfb.
    /// </summary>
    public class SkypeObserverTests : IDisposable
    {
        static readonly string SkypePath = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Skype" );
        const string RunKeyName = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// These are the observers made by newObserver, which Dispose stops after the test.
        /// </summary>
        List<SkypeObserver> _observers = new List<SkypeObserver>();

        public void Dispose()
        {
            // Observers whose window is already disposed are skipped, since
            // closingMainWindowStopsObservingAndStopClosesIt closes or stops some itself.
            foreach ( SkypeObserver observer in _observers.Where( observer => !observer._mainForm.IsDisposed ) )
            {
                observer.stop();
            }
            // This also kills the Skype processes that observers started from their command line,
            // so the next test begins with none running.
            foreach ( Process skype in Process.GetProcessesByName( "Skype" ) )
            {
                skype.Kill();
            }
        }

        SkypeObserver newObserver( params string[] args )
        {
            SkypeObserver observer = new SkypeObserver( args );
            _observers.Add( observer );
            return observer;
        }

        /// <summary>
        /// The condition is checked up to 101 times with 100 sleeps of 100 ms in between, so the
        /// assertion fails after about ten seconds.
        /// </summary>
        static void waitUntil( Func<bool> condition )
        {
            for ( int tries = 0; !condition(); ++tries )
            {
                Assert.True( tries < 100, "timed out" );
                Thread.Sleep( 100 );
            }
        }

        static int processOf( IntPtr window )
        {
            int processId;
            NativeMethods.GetWindowThreadProcessId( window, out processId );
            return processId;
        }

        /// <summary>
        /// This keeps the top-level windows whose owning process id equals the Skype process id.
        /// </summary>
        static IntPtr[] windowsOf( Process skype )
        {
            return NativeMethods.GetToplevelWindows().Where( window => processOf( window ) == skype.Id ).ToArray();
        }

        static bool isVisible( IntPtr window )
        {
            NativeMethods.WINDOWINFO windowInfo;
            NativeMethods.GetWindowInfo( window, out windowInfo );
            // The visible bit is masked out of the style, so for example 0x10CF0000 counts as
            // visible and 0x00CF0000 as hidden.
            return ( windowInfo.dwStyle & (uint)NativeMethods.WindowStyles.WS_VISIBLE ) != 0;
        }

        static Process startSkype()
        {
            Process skype = Process.Start( SkypePath );
            // Two top-level windows count as Skype being ready, so tests don't look for windows
            // that don't exist yet.
            waitUntil( () => windowsOf( skype ).Length == 2 );
            return skype;
        }

        static void toggleOptionsDialog( Process skype )
        {
            // SIGUSR1 is sent through kill, and waiting for kill to exit makes sure the signal has
            // gone out before the test goes on. The same signal opens the dialog and closes it
            // again.
            Process.Start( "kill", "-USR1 " + skype.Id ).WaitForExit();
        }

        static OptionsForm openOptionsForm()
        {
            // This gives null when no panel is open, which the tests poll for as the dialog opens
            // and closes.
            return Application.OpenForms.OfType<OptionsForm>().FirstOrDefault();
        }

        [Fact]
        public void findsRunningSkypeByName()
        {
            Process skype = startSkype();
            SkypeObserver observer = newObserver();
            Assert.True( observer.determineSkypeProcessSearchMethod() );
            Assert.StartsWith( "SkypeSedator is looking for Skype process ...", observer._mainForm.textLabel.Text );

            IntPtr found = IntPtr.Zero;
            // The callback receives the handle of the main window the observer found.
            observer.startObserving( mainWindow => found = mainWindow );
            waitUntil( () => found != IntPtr.Zero );
            Assert.Equal( skype.Id, processOf( found ) );
        }

        [Fact]
        public void startsSkypeOfCommandLineAndRefusesOtherFiles()
        {
            // With a Skype path on the command line, the observer starts Skype itself and passes
            // on the remaining arguments.
            SkypeObserver observer = newObserver( SkypePath, "/minimized", "/x" );
            Assert.True( observer.determineSkypeProcessSearchMethod() );
            IntPtr found = IntPtr.Zero;
            observer.startObserving( mainWindow => found = mainWindow );
            waitUntil( () => found != IntPtr.Zero );
            int skypeId = processOf( found );
            // /proc cmdline separates the arguments with NUL and ends with one, hence the expected
            // path\0/minimized\0/x\0.
            Assert.Equal( SkypePath + "\0/minimized\0/x\0", File.ReadAllText( "/proc/" + skypeId + "/cmdline" ) );
            Assert.Contains( "Looking for created Skype process " + skypeId, observer._mainForm.textLabel.Text );

            SkypeObserver refusing = newObserver( "/bin/true" );
            // The call runs on a task because it blocks until its message box is answered.
            Task<bool> determining = Task.Run( () => refusing.determineSkypeProcessSearchMethod() );
            // The refusal's message box is answered as a person would, with Return.
            while ( !determining.Wait( 500 ) )
            {
                // The box uses the form's title as its caption, so the exact-title search finds
                // it. This is retried every 500 ms because the box may not exist yet.
                Process.Start( "xdotool", "search --name ^SkypeSedator$ key --window %@ Return" ).WaitForExit();
            }
            Assert.False( determining.Result );
        }

        [Fact]
        public void closesHomeAndMainWindows()
        {
            Process skype = startSkype();
            // Giving the process directly skips determineSkypeProcessSearchMethod.
            SkypeObserver observer = new SkypeObserver( () => skype );
            observer.startObserving();
            Assert.Equal( "tSkMainForm", NativeMethods.GetClassName( observer.waitForSkypeMainWindow( 5000 ) ) );
            // Skype's windows are expected to end up hidden, not destroyed.
            waitUntil( () => !windowsOf( skype ).Any( isVisible ) );
        }

        [Fact]
        public void optionsPanelOpensBelowOptionsDialogAndClosesWithIt()
        {
            // The key is created first so the panel has a Run key to read.
            Registry.CurrentUser.CreateSubKey( RunKeyName );
            Process skype = startSkype();
            new SkypeObserver( () => skype ).startObserving();
            toggleOptionsDialog( skype );
            waitUntil( () => openOptionsForm() != null );
            IntPtr dialog = windowsOf( skype ).Single( window => NativeMethods.GetClassName( window ) == "TOptionsForm" );
            NativeMethods.WINDOWINFO dialogInfo;
            NativeMethods.GetWindowInfo( dialog, out dialogInfo );
            OptionsForm panel = openOptionsForm();
            // The panel sits right below the dialog with the same left edge and width: a dialog
            // spanning 100 to 500 with bottom 400 puts the panel at (100, 400), 400 wide.
            Assert.Equal( new[] { dialogInfo.rcWindow.Left, dialogInfo.rcWindow.Bottom, dialogInfo.rcWindow.Right - dialogInfo.rcWindow.Left },
                          new[] { panel.Left, panel.Top, panel.Width } );

            toggleOptionsDialog( skype );
            waitUntil( () => openOptionsForm() == null );
        }

        [Fact]
        public void optionsPanelShowsAndWritesRunValue()
        {
            RegistryKey run = Registry.CurrentUser.CreateSubKey( RunKeyName );
            run.SetValue( "SkypeSedator", "\"/a/SkypeSedator.exe\" -x" );
            // The rectangle is left empty because placement isn't checked here.
            using ( OptionsForm panel = new OptionsForm( new NativeMethods.RECT() ) )
            {
                Assert.True( panel.startupCommandCheckBox.Checked );
                Assert.Equal( "\"/a/SkypeSedator.exe\" -x", panel.startupCommandTextBox.Text );
                Assert.Equal( "\"/a/SkypeSedator.exe\" -x", run.GetValue( "SkypeSedator" ) );

                // Each change writes through to the registry at once: unchecking deletes the
                // value, checking writes the generated command, and editing the text stores the
                // text.
                panel.startupCommandCheckBox.Checked = false;
                Assert.Null( run.GetValue( "SkypeSedator" ) );
                panel.startupCommandCheckBox.Checked = true;
                Assert.Equal( SkypeObserver.getGeneratedSkypeSedatorCommandValue(), run.GetValue( "SkypeSedator" ) );
                panel.startupCommandTextBox.Text = "\"/c/SkypeSedator.exe\" -y";
                Assert.Equal( "\"/c/SkypeSedator.exe\" -y", run.GetValue( "SkypeSedator" ) );
            }
        }

        // install() closes its Run key, and Mono's registry then refuses every other open handle of
        // that key, so the value is read through a new one.
        static object runValueAfterInstall()
        {
            return Registry.CurrentUser.OpenSubKey( RunKeyName ).GetValue( "SkypeSedator" );
        }

        [Theory]
        [InlineData( "\"/a/SkypeSedator.exe\" \"/b/Skype\" /minimized", " \"/b/Skype\" /minimized" )]
        [InlineData( "/a/SkypeSedator.exe -x", " -x" )]
        [InlineData( "\"/a/SkypeSedator.exe\"", "" )]
        public void installRewritesPathAndKeepsOptions( string runValue, string options )
        {
            // This registers Skype's open command, which the next test removes to make Skype count
            // as not registered.
            Registry.ClassesRoot.CreateSubKey( @"skype\shell\open\command" ).SetValue( "", "\"" + SkypePath + "\" \"/uri:%1\"" );
            RegistryKey run = Registry.CurrentUser.CreateSubKey( RunKeyName );
            run.SetValue( "Skype", "\"" + SkypePath + "\" /minimized" );
            run.SetValue( "SkypeSedator", runValue );
            SkypeObserver observer = newObserver();
            // Running install twice shows a second run leaves its own result alone. The path is
            // replaced by the generated command and whatever followed it is kept, so
            // "/a/SkypeSedator.exe -x" becomes the generated command plus " -x".
            for ( int start = 0; start < 2; ++start )
            {
                observer.install();
                Assert.Equal( SkypeObserver.getGeneratedSkypeSedatorCommandValue() + options, runValueAfterInstall() );
            }
        }

        [Fact]
        public void installTakesSkypeWithoutOpenCommandAsNotRegistered()
        {
            // Passing false means no exception is thrown when the key is already absent.
            Registry.ClassesRoot.DeleteSubKeyTree( "skype", false );
            RegistryKey run = Registry.CurrentUser.CreateSubKey( RunKeyName );
            run.SetValue( "Skype", "\"" + SkypePath + "\" /minimized" );
            run.DeleteValue( "SkypeSedator", false );
            newObserver().install();
            // With Skype not registered, install writes no SkypeSedator value.
            Assert.Null( runValueAfterInstall() );
        }

        [Fact]
        public void closingMainWindowStopsObservingAndStopClosesIt()
        {
            startSkype();
            SkypeObserver observer = newObserver();
            Assert.True( observer.determineSkypeProcessSearchMethod() );
            int passes = 0;
            // The callback counts passes, and the first one shows that observing is running.
            observer.startObserving( mainWindow => ++passes );
            waitUntil( () => passes > 0 );
            // The form belongs to its own UI thread, so it is closed through Invoke.
            observer._mainForm.Invoke( new MethodInvoker( observer._mainForm.Close ) );
            int passesAtClose = passes;
            // This sleep gives a continuing observer time to report more passes.
            Thread.Sleep( 1500 );
            // A pass that was already running when the window closed may still report.
            Assert.InRange( passes, passesAtClose, passesAtClose + 1 );

            // This observer never observes, yet stop still disposes its form.
            SkypeObserver stopped = newObserver();
            stopped.stop();
            Assert.True( stopped._mainForm.IsDisposed );
        }
    }
}
