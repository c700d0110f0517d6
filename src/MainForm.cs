/*
 * A dialog where the user picks the zip path and starts a diagnostics run. The engine is built
 * elsewhere and passed in, and its OutputZipFile fills the text box. Start copies the box back to
 * the engine and runs RunTasks on a BackgroundWorker. Meanwhile a modal ProgressForm receives the
 * worker's progress and completion events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValteMex.Diagnostics
{
    public partial class MainForm : Form
    {
        private readonly DiagnosticsEngine engine;

        internal MainForm(DiagnosticsEngine engine)
        {
            this.engine = engine;
            InitializeComponent();
            Program.ChangeFont(this.Controls, ValteMex.Orion.Core.Strings.Resources.Winforms_UI_Font);
            // Keeps the current point size and changes only the font family.
            this.Font = new Font(ValteMex.Orion.Core.Strings.Resources.Winforms_UI_Font, this.Font.Size);
            outputFileBox.Text = engine.OutputZipFile;
        }

        private void OnBrowseClick(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "Zip files (*.zip)|*.zip";
                // Opens the dialog at the path now in the box; Cancel leaves the box unchanged.
                dialog.FileName = outputFileBox.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    outputFileBox.Text = dialog.FileName;
                }
            }
        }

        private void OnStartClick(object sender, EventArgs e)
        {
            engine.OutputZipFile = outputFileBox.Text;
            using (ProgressForm progressForm = new ProgressForm())
            using (BackgroundWorker worker = new BackgroundWorker())
            {
                worker.WorkerReportsProgress = true;
                // RunTasks runs on a pool thread, and BackgroundWorker raises ProgressChanged and
                // RunWorkerCompleted on the UI thread that called RunWorkerAsync.
                worker.DoWork += (s, args) => engine.RunTasks(worker);
                worker.ProgressChanged += progressForm.OnProgressChanged;
                worker.RunWorkerCompleted += progressForm.OnRunWorkerCompleted;
                worker.RunWorkerAsync();
                // The worker is started first, and ShowDialog then blocks this handler until the
                // progress form closes; after that both objects are disposed.
                progressForm.ShowDialog(this);
            }
        }
    }
}
