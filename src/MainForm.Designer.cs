namespace ValteMex.Diagnostics
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.outputFileLabel = new System.Windows.Forms.Label();
            this.outputFileBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.startButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // outputFileLabel
            // 
            this.outputFileLabel.AutoSize = true;
            this.outputFileLabel.Location = new System.Drawing.Point(12, 9);
            this.outputFileLabel.Name = "outputFileLabel";
            this.outputFileLabel.Size = new System.Drawing.Size(58, 13);
            this.outputFileLabel.TabIndex = 0;
            this.outputFileLabel.Text = "Output file:";
            // 
            // outputFileBox
            // 
            this.outputFileBox.Location = new System.Drawing.Point(12, 27);
            this.outputFileBox.Name = "outputFileBox";
            this.outputFileBox.Size = new System.Drawing.Size(335, 20);
            this.outputFileBox.TabIndex = 1;
            // 
            // browseButton
            // 
            this.browseButton.Location = new System.Drawing.Point(353, 25);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(32, 23);
            this.browseButton.TabIndex = 2;
            this.browseButton.Text = "...";
            this.browseButton.Click += new System.EventHandler(this.OnBrowseClick);
            // 
            // startButton
            // 
            this.startButton.Location = new System.Drawing.Point(310, 58);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(75, 23);
            this.startButton.TabIndex = 3;
            this.startButton.Text = "Start";
            this.startButton.Click += new System.EventHandler(this.OnStartClick);
            // 
            // MainForm
            // 
            this.AcceptButton = this.startButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(397, 93);
            this.Controls.Add(this.outputFileLabel);
            this.Controls.Add(this.outputFileBox);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.startButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Diagnostics";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label outputFileLabel;
        private System.Windows.Forms.TextBox outputFileBox;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.Button startButton;
    }
}
