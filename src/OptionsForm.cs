/*
 * Shows a small panel under the watched client's options window and binds its check box and text
 * box to this program's value in the current user's Run registry key. Checking writes a generated
 * command, unchecking deletes the value, and each text edit writes the text back. startRunning
 * gives the panel its own message loop on a separate thread.
 */
using System;
using System.Threading;

namespace SkypeSedator
{
    public partial class OptionsForm
    {
        public OptionsForm( NativeMethods.RECT skypeOptionWindowRect )
        {
            this.InitializeComponent();
            // Manual placement puts the panel flush under the given rectangle, with the same
            // width.
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            Top = skypeOptionWindowRect.Bottom;
            Left = skypeOptionWindowRect.Left;
            Width = skypeOptionWindowRect.Right - skypeOptionWindowRect.Left;

            //Setup autostart
            string skypeSedatorCommandValueName;
            Microsoft.Win32.RegistryKey autoStartKey = SkypeObserver.getAutoStartKey( out skypeSedatorCommandValueName );
            string autoStartSkypeSedatorValue = autoStartKey.GetValue( skypeSedatorCommandValueName ) as string;

            // When a non-empty value is found, setting Checked raises CheckedChanged, which
            // overwrites the value with the generated command. The next line must follow so that
            // the saved text is put back, and TextChanged then writes it to the registry again,
            // keeping any extra options.
            startupCommandCheckBox.Checked = !string.IsNullOrEmpty( autoStartSkypeSedatorValue );
            startupCommandTextBox.Text = autoStartSkypeSedatorValue;
            startupCommandTextBox.Enabled = startupCommandCheckBox.Checked;
        }

        private void startupCommandCheckBox_CheckedChanged( object sender, EventArgs e )
        {
            startupCommandTextBox.Enabled = startupCommandCheckBox.Checked;

            string skypeSedatorCommandValueName;
            Microsoft.Win32.RegistryKey autoStartKey = SkypeObserver.getAutoStartKey( out skypeSedatorCommandValueName );
            if ( ( sender as System.Windows.Forms.CheckBox ).Checked )
            {
                // Setting Text already raises TextChanged, which stores the command; the next line
                // stores the same command again.
                startupCommandTextBox.Text = SkypeObserver.getGeneratedSkypeSedatorCommandValue();
                autoStartKey.SetValue( skypeSedatorCommandValueName, startupCommandTextBox.Text );
            }
            else
            {
                autoStartKey.DeleteValue( skypeSedatorCommandValueName );
            }
        }

        private void startupCommandTextBox_TextChanged( object sender, EventArgs e )
        {
            string skypeSedatorCommandValueName;
            Microsoft.Win32.RegistryKey autoStartKey = SkypeObserver.getAutoStartKey( out skypeSedatorCommandValueName );
            // Each edit is written straight to the value, including an empty text.
            autoStartKey.SetValue( skypeSedatorCommandValueName, startupCommandTextBox.Text );
        }

        public void startRunning()
        {
            //Do it on another thread to get away from locking issues
            // An STA thread, as Windows Forms needs; a background one, so that the panel does not
            // keep the program running.
            Thread thread = new Thread( () =>
            {
                // Returns only when the panel closes, which ends this thread.
                System.Windows.Forms.Application.Run( this ); 
            } );
            thread.SetApartmentState( ApartmentState.STA );
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
