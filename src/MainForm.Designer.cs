using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SkypeSedator
{
    public partial class MainForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.Label textLabel;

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
			this.textLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			
			// textLabel
			
			this.textLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textLabel.Location = new System.Drawing.Point(0, 0);
			this.textLabel.Name = "textLabel";
			this.textLabel.Padding = new System.Windows.Forms.Padding(12);
			this.textLabel.TabIndex = 0;

			//MainForm
			
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(460, 120);
			this.Controls.Add(this.textLabel);
			this.Name = "MainForm";
			this.Text = "SkypeSedator";

			this.ResumeLayout(false);
        }
    }
}
