/*
 * Lets the user build a list of files and folders for one container and, on OK, writes it as CSV
 * records to a fixed temp file under roaming AppData. The chosen dictionary and the list box are
 * kept in step: AddPath adds to both only for a new path, and Remove takes the selected path out
 * of both. btnOk_Click truncates the file, then has Functions.WriteTempData append one record per
 * path with a size measured on disk. Only after every record is written does it set DialogResult
 * to OK. OnFormClosed empties the file whenever the result is not OK, so a write that fails
 * partway leaves nothing once the form closes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GarnoDor.Logics;

namespace GarnoDor.Dialogs
{
    /// <summary>
    /// The backup wizard's file step: the user adds files and folders for the chosen container.
    /// OK writes them to T Box\Logs\Temp.csv, which BackupCreateDialog then reads; Cancel leaves
    /// that file empty, so the wizard never shows another plan's files.
    /// </summary>
    public class BackupDirectoryForm : Form
    {
        /// <summary>
        /// Written as the last field of every record.
        /// </summary>
        private readonly string containerName;
        /// <summary>
        /// Every instance uses the same path, so each OK replaces the previous list.
        /// </summary>
        private readonly string tempFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Logs\\Temp.csv";
        // The time each path was chosen, by path.
        private readonly Dictionary<string, DateTime> chosen = new Dictionary<string, DateTime>();
        private readonly ListBox listPaths = new ListBox { Dock = DockStyle.Fill };

        public BackupDirectoryForm(string containerName)
        {
            this.containerName = containerName;
            Text = "Select files and folders - " + containerName;
            Size = new System.Drawing.Size(620, 420);
            StartPosition = FormStartPosition.CenterScreen;

            // Right-to-left flow puts the first button added at the right edge, so the bar reads
            // Add Files, Add Folder, Remove, OK, Cancel from left to right.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(NewButton("Cancel", btnCancel_Click));
            buttons.Controls.Add(NewButton("OK", btnOk_Click));
            buttons.Controls.Add(NewButton("Remove", btnRemove_Click));
            buttons.Controls.Add(NewButton("Add Folder", btnAddFolder_Click));
            buttons.Controls.Add(NewButton("Add Files", btnAddFiles_Click));
            Controls.Add(listPaths);
            Controls.Add(buttons);
        }

        private static Button NewButton(string text, EventHandler click)
        {
            Button button = new Button { Text = text, Width = 100, Height = 28 };
            button.Click += click;
            return button;
        }

        private void AddPath(string path)
        {
            // A repeated path keeps its first choosing time and appears once. Keys compare
            // case-sensitively, so paths differing only in case are both kept.
            if (!chosen.ContainsKey(path))
            {
                chosen.Add(path, DateTime.Now);
                listPaths.Items.Add(path);
            }
        }

        private void btnAddFiles_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog fileDialog = new OpenFileDialog { Multiselect = true })
            {
                if (fileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (string file in fileDialog.FileNames)
                    {
                        AddPath(file);
                    }
                }
            }
        }

        private void btnAddFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                if (folderDialog.ShowDialog(this) == DialogResult.OK)
                {
                    AddPath(folderDialog.SelectedPath);
                }
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (listPaths.SelectedItem != null)
            {
                // SelectedItem is read for the dictionary before the list box item goes. Removing
                // the item first would clear the selection and leave null for the second step.
                chosen.Remove((string)listPaths.SelectedItem);
                listPaths.Items.Remove(listPaths.SelectedItem);
            }
        }

        /// <summary>
        /// One line a path: 0 the path, 1 not yet uploaded, 2 the time of choosing, 3 its size in
        /// MB (a folder's files summed) and 4 the container.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                // Truncating first means records are appended for the current paths only, not onto
                // an earlier list.
                File.WriteAllText(tempFile, string.Empty);
                Functions functions = new Functions();
                foreach (KeyValuePair<string, DateTime> path in chosen)
                {
                    // A path that is not an existing file is treated as a folder, and all its
                    // nested files are summed. If the folder is gone, GetFiles throws, the catch
                    // shows the message and DialogResult stays unset.
                    long bytes = File.Exists(path.Key)
                        ? new FileInfo(path.Key).Length
                        : new DirectoryInfo(path.Key).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                    // For example, 1,572,864 bytes / 1,048,576 = 1.5, which gives "1.5". The
                    // invariant culture keeps the dot on every machine.
                    string sizeInMB = Math.Round(bytes / 1048576.0, 2).ToString(CultureInfo.InvariantCulture);
                    // "False" marks the path as not yet uploaded. The choosing time is written in
                    // the current culture's date format.
                    functions.WriteTempData(tempFile, new List<string> { path.Key, "False", path.Value.ToString(), sizeInMB, containerName });
                }
                // On a form shown with ShowDialog this closes it, and OnFormClosed then sees OK
                // and keeps the file.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Cancel and the close box alike leave no list behind.
            if (DialogResult != DialogResult.OK)
            {
                File.WriteAllText(tempFile, string.Empty);
            }
            base.OnFormClosed(e);
        }
    }
}
