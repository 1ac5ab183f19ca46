using System;
using System.Threading;
using System.Windows.Forms;

namespace SkypeSedator
{
    public partial class MainForm
    {
        private ManualResetEvent _runningEvent = new ManualResetEvent( false );

        public MainForm()
        {
            this.InitializeComponent();
            Shown += ( sender, e ) => { _runningEvent.Set(); };
        }

        public void startRunning()
        {
            // A foreground STA thread of its own, so that the program runs until this window is closed.
            Thread thread = new Thread( () => { System.Windows.Forms.Application.Run( this ); } );
            thread.SetApartmentState( ApartmentState.STA );
            thread.Start();
            // Returns once the window is shown, so that it can take calls from any thread.
            _runningEvent.WaitOne();
        }

        public void DisplayText( string text )
        {
            Invoke( new MethodInvoker( () => { textLabel.Text = text; } ) );
        }

        public DialogResult ShowMessageBox( string text, MessageBoxButtons buttons )
        {
            return (DialogResult)Invoke( new Func<DialogResult>( () => MessageBox.Show( this, text, Text, buttons ) ) );
        }

        public void stopRunning()
        {
            Invoke( new MethodInvoker( Close ) );
        }
    }
}
