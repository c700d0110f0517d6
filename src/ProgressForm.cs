/*
 * Shows a fixed dialog with a status label and a progress bar, driven by a BackgroundWorker's
 * ProgressChanged and RunWorkerCompleted events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValteMex.Diagnostics
{
    public partial class ProgressForm : Form
    {
        const int MinimumProgress = 2;

        public ProgressForm()
        {
            InitializeComponent();
            Program.ChangeFont(this.Controls, ValteMex.Orion.Core.Strings.Resources.Winforms_UI_Font);
            this.Font = new Font(ValteMex.Orion.Core.Strings.Resources.Winforms_UI_Font, this.Font.Size);
            this.Text = ValteMex.Orion.Core.Strings.Resources.DIAGNCODE_VB1_3;
        }

        public void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The floor of 2 keeps a sliver of the bar visible at 0 percent. UserState must be
            // non-null, or setting the label throws.
            progressBar.Value = Math.Max(MinimumProgress, e.ProgressPercentage);
            statusLabel.Text = e.UserState.ToString();
        }

        public void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar.Value = progressBar.Maximum;
            Close();
        }
    }
}
