/*
 * Builds the observer from the command-line arguments and stops it if no way to find the client's
 * process was chosen. Otherwise it checks the start-up registry entry and starts polling.
 */
using System;
using System.Diagnostics;

namespace SkypeSedator
{
    public delegate Process GetProcessDelegate();

    static class Program
    {
        /// <summary>
        /// Watches Skype; the program ends when the main window is closed.
        /// </summary>
        [STAThread]
        static void Main( string[] args )
        {
            SkypeObserver skypeObserver = new SkypeObserver( args );
            if ( !skypeObserver.determineSkypeProcessSearchMethod() )
            {
                skypeObserver.stop();
                return;
            }
            skypeObserver.install();

            // Each pass that finds the main window reports its handle in the main form.
            skypeObserver.startObserving( ( mainWindowHandle ) =>
            {
                skypeObserver._mainForm.DisplayText( string.Format( "SkypeSedator found Skype's main window {0}.", mainWindowHandle ) );
            } );
        }
    }
}
