using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SkypeSedator
{
    public partial class OptionsForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.TextBox startupCommandTextBox;
        public System.Windows.Forms.CheckBox startupCommandCheckBox;

        protected override void Dispose( bool disposing )
        {
            if ( disposing  &&  components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.startupCommandTextBox = new System.Windows.Forms.TextBox();
			this.startupCommandCheckBox = new System.Windows.Forms.CheckBox();
			
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			
			// pictureBox1
			
			this.pictureBox1.Image = global::SkypeSedator.Properties.Resources.MainIcon;
			this.pictureBox1.Location = new System.Drawing.Point(12, 9);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(44, 63);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			
			// label1
			
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(62, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(63, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "AutoStartup";
			
			// startupCommandTextBox
			
			this.startupCommandTextBox.Location = new System.Drawing.Point(145, 9);
			this.startupCommandTextBox.Name = "startupCommandTextBox";
			this.startupCommandTextBox.Size = new System.Drawing.Size(415, 20);
			this.startupCommandTextBox.TabIndex = 2;
			this.startupCommandTextBox.TextChanged += new System.EventHandler(this.startupCommandTextBox_TextChanged);
			
			// startupCommandCheckBox
			
			this.startupCommandCheckBox.AutoSize = true;
			this.startupCommandCheckBox.Location = new System.Drawing.Point(127, 13);
			this.startupCommandCheckBox.Name = "startupCommandCheckBox";
			this.startupCommandCheckBox.Size = new System.Drawing.Size(15, 14);
			this.startupCommandCheckBox.TabIndex = 3;
			this.startupCommandCheckBox.UseVisualStyleBackColor = true;
			this.startupCommandCheckBox.CheckedChanged += new System.EventHandler(this.startupCommandCheckBox_CheckedChanged);

			//OptionsForm
			
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(212, 226, 242);
			this.ClientSize = new System.Drawing.Size(572, 84);
			this.Controls.Add(this.startupCommandCheckBox);
			this.Controls.Add(this.startupCommandTextBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "SkypeSedator - Options";

			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
        }
    }
}
