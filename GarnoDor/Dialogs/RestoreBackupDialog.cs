/*
 * Runs a three-step wizard that schedules a one-time restore from an existing backup plan. The
 * first panel takes a backup plan, a start time and a target folder. The second takes a restore
 * plan name, an email and a contact name, which IsValidDetails checks. The third shows a summary
 * built by CollectSummary. Finish registers a Windows scheduled task through SchedulerCreate and,
 * only if that returns true, records the plan and a pending file-restore row through
 * SchedulerSave. Which panel is visible is the only wizard state, and the Next and Previous
 * handlers branch on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GarnoDor.Logics;
using System.Data.SqlClient;
using Microsoft.Win32.TaskScheduler;
using TriggerCollection = Microsoft.Win32.TaskScheduler.TriggerCollection;
using System.Windows.Markup;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using AzureUploader;

namespace GarnoDor.Dialogs
{
    /// <summary>
    /// Interaction logic for RestoreBackupDialog.xaml
    /// </summary>
    public partial class RestoreBackupDialog : Window
    {
        /// <summary>
        /// In this file objdb is used only once, when btnFinish_Click closes it in its finally
        /// block.
        /// </summary>
        Connetions objdb = new Connetions();
        /// <summary>
        /// Every scheduler name lookup, container lookup and insert in this window goes through
        /// this instance.
        /// </summary>
        ConnectionsXml xml = new ConnectionsXml();

        public RestoreBackupDialog()
        {
            InitializeComponent();
            // The combo box is filled before the first panel is shown, so the plan list is ready
            // as soon as the window opens.
            FillBackupPlan();
            StackMain.Visibility = System.Windows.Visibility.Visible;
            // The default start time is ten minutes ahead, so an unchanged value still gives a
            // future trigger; opening the window at 14:00 gives 14:10.
            datepickerO.Value = DateTime.Now.AddMinutes(10);
        }
        private void FillBackupPlan()
        {
            try
            {
                // Only names returned for the "BackupFile" type are offered. If there are none, a
                // message is shown but the window stays open with an empty list, and Next then
                // stops at the plan check.
                List<string> name = xml.SelectSchedulerList("BackupFile");
                if (name.Count > 0)
                {
                    for (int i = 0; i < name.Count; i++)
                    {
                        comboBackupPlan.Items.Add(name[i]);
                    }
                }
                else
                {
                    MessageBox.Show("No Backup plan exist", "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception");
            }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the folder dialog is cancelled, the label keeps its earlier path, or stays
                // empty.
                System.Windows.Forms.FolderBrowserDialog fldrBrowser = new System.Windows.Forms.FolderBrowserDialog();
                if (fldrBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    lblRestorePath.Content = fldrBrowser.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception");
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The visible panel decides what Next does. There is no branch for the summary
                // panel because Next is hidden while that panel is shown.
                if (StackMain.IsVisible)
                {
                    // The checks run in order and only the first failure is reported. A plan, a
                    // start time and a restore folder are all required to move on.
                    if (comboBackupPlan.SelectedIndex < 0)
                    {
                        MessageBox.Show("Please select Backup plan for restore", "Alert", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    }
                    else if (string.IsNullOrEmpty(datepickerO.Text))
                    {
                        MessageBox.Show("Please select date time", "Alert", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    }
                    else if (string.IsNullOrEmpty(Convert.ToString(lblRestorePath.Content)))
                    {
                        MessageBox.Show("Please select restoration path", "Alert", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    }
                    else
                    {
                        // The summary panel is collapsed here as well, so only the details panel
                        // is visible afterwards.
                        StackMain.Visibility = System.Windows.Visibility.Collapsed;
                        StackDetails.Visibility = System.Windows.Visibility.Visible;
                        StackSummary.Visibility = System.Windows.Visibility.Collapsed;

                        btnPrevious.Visibility = System.Windows.Visibility.Visible;
                        btnNext.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else if (StackDetails.IsVisible)
                {
                    // IsValidDetails shows its own message on failure, so a false result just
                    // leaves the user on the details panel.
                    if (IsValidDetails())
                    {
                        // The summary is rebuilt on every pass, so going back and editing a field
                        // is reflected when the summary is shown again.
                        CollectSummary();
                        StackDetails.Visibility = System.Windows.Visibility.Collapsed;
                        StackSummary.Visibility = System.Windows.Visibility.Visible;

                        btnFinish.Visibility = System.Windows.Visibility.Visible;
                        btnNext.Visibility = System.Windows.Visibility.Collapsed;
                        btnPrevious.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception");
            }

        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // On the first panel Previous is hidden and neither branch matches, so a click there
            // changes nothing.
            if (StackDetails.IsVisible)
            {
                StackMain.Visibility = System.Windows.Visibility.Visible;
                StackDetails.Visibility = System.Windows.Visibility.Collapsed;
                StackSummary.Visibility = System.Windows.Visibility.Collapsed;
                btnPrevious.Visibility = System.Windows.Visibility.Collapsed;
                btnNext.Visibility = System.Windows.Visibility.Visible;
            }
            else if (StackSummary.IsVisible)
            {
                // Going back from the summary puts Next back and hides Finish, matching the state
                // that Next set on the way in.
                StackMain.Visibility = System.Windows.Visibility.Collapsed;
                StackDetails.Visibility = System.Windows.Visibility.Visible;
                StackSummary.Visibility = System.Windows.Visibility.Collapsed;
                btnPrevious.Visibility = System.Windows.Visibility.Visible;
                btnFinish.Visibility = System.Windows.Visibility.Collapsed;
                btnNext.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                try
                {
                    // The name is checked again even though IsValidDetails already checked it. A
                    // duplicate stops before any task is created, and the window stays open.
                    if (!xml.IsExistsSchedulerName(txtBackupName.Text))
                    {
                        // SchedulerSave runs only after the task has been registered. Each failure
                        // path shows the same message.
                        if (SchedulerCreate() == true)
                        {
                            if (SchedulerSave() == true)
                            {
                                MessageBox.Show("Scheduler is created successfully.", "Scheduler Confirmation", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                            }
                            else
                            {
                                MessageBox.Show("Scheduler could not created, please contact to ZENMEZO support.", "Scheduler Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                            }
                        }
                        else
                        {
                            MessageBox.Show("Scheduler could not created, please contact to ZENMEZO support.", "Scheduler Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                        }
                        // The window closes after both the success message and the failure
                        // message, but not on the duplicate-name path.
                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show("Restore plan name already exist", "Alert", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            finally
            {
                // objdb is closed whichever path is taken, including the exception path.
                objdb.Close();
            }
        }

        public void CollectSummary()
        {
            try
            {
                lblBackupName.Content = txtBackupName.Text;
                lblEmailID.Content = txtEmail.Text;
                lblName.Content = txtUserName.Text;
                lblShowBackupName.Content = comboBackupPlan.SelectedItem;
                lblShowRestoredPath.Content = lblRestorePath.Content;
                // The type is always "Once", which matches the single TimeTrigger that
                // SchedulerCreate adds.
                lblBackupType.Content = "Once";
                lblStartDate.Content = datepickerO.Value.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception");
            }
        }

        public bool SchedulerCreate()
        {

            try
            {
                using (TaskService service = new TaskService())
                {
                    TaskDefinition td = service.NewTask();
                    td.RegistrationInfo.Description = "T Box Backup Tool Restore Plan";
                    // The task runs as the current domain user with S4U logon, which needs no
                    // stored password. LUA keeps it at least privilege, and Parallel lets a new
                    // run start while an earlier run is still going.
                    td.Principal.UserId = (System.Environment.UserDomainName + "\\" + System.Environment.UserName);
                    td.Principal.RunLevel = TaskRunLevel.LUA;
                    td.Principal.LogonType = TaskLogonType.S4U;
                    td.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;
                    TriggerCollection trgr = td.Triggers;
                    // This single time trigger makes the task fire once, at the chosen start time.
                    TimeTrigger mtrigger = new TimeTrigger
                    {
                        StartBoundary = Convert.ToDateTime(datepickerO.Value)
                    };
                    trgr.Add(mtrigger);
                    // The action starts an uploader executable under the roaming application data
                    // folder. Its argument is the plan name followed by "/RestoreFile", so plan
                    // "Docs" gives "Docs/RestoreFile". IsValidDetails rejects "/" in plan names,
                    // so the first "/" marks where the name ends.
                    td.Actions.Add(new ExecAction(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Uploader\\bin\\ZenmezoAzureBackup.exe", (txtBackupName.Text + "/RestoreFile"), null));
                    // The task is registered in the root folder under the plan name with
                    // CreateOrUpdate, so an existing task with the same name is replaced rather
                    // than rejected.
                    service.RootFolder.RegisterTaskDefinition(txtBackupName.Text, td, TaskCreation.CreateOrUpdate, (System.Environment.UserDomainName + "\\" + System.Environment.UserName), null, TaskLogonType.S4U, null);
                    // True means registration did not throw. Any exception in building or
                    // registering the task is shown and turns into false.
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        public bool SchedulerSave()
        {
            // This window is created but is not shown within this method, and is closed on the
            // way out so that it does not keep the application running.
            MainWindow obj = new MainWindow();
            try
            {
                int schedulerId;
                // The restore record points at the container of the selected backup plan. An empty
                // or null result stops the save before anything is written.
                string containerName = xml.SelectContainer(comboBackupPlan.SelectedItem.ToString());
                if (!string.IsNullOrEmpty(containerName))
                {
                    // This is the third check of the same name, made just before the insert.
                    if (!xml.IsExistsSchedulerName(txtBackupName.Text))
                    {
                        Scheduler sdRestore = new Scheduler();
                        sdRestore.SchedulerName = txtBackupName.Text;
                        sdRestore.MailId = txtEmail.Text;
                        sdRestore.ContactName = txtUserName.Text;
                        sdRestore.ContainerName = containerName;
                        sdRestore.Type = "RestoreFile";
                        sdRestore.CreateDate = DateTime.Now;
                        sdRestore.Active = true;
                        // The id returned by the insert links the FileRestore row below to this
                        // scheduler.
                        schedulerId = xml.InsertNewScheduler(sdRestore);
                        // FilePath is always the fixed application folder under roaming
                        // application data, while RestorePath holds the folder the user chose.
                        String filePath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\";
                        FileRestore fr_rstr = new FileRestore();
                        fr_rstr.FilePath = filePath;
                        fr_rstr.SchedulerId = schedulerId;
                        // The row starts as not restored, with a count of 0 and a size of "0".
                        // RestoredTime is set to the insert time.
                        fr_rstr.IsRestored = false;
                        fr_rstr.InsertTime = DateTime.Now;
                        fr_rstr.SizeInMB = "0";
                        fr_rstr.RestoreCount = 0;
                        fr_rstr.RestoredTime = DateTime.Now;
                        fr_rstr.RestorePath = lblRestorePath.Content.ToString();
                        xml.InsertNewFileRestore(fr_rstr);
                        return true;
                    }
                    else
                    {
                        MessageBox.Show("Restore plan name already exist", "Alert", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show("Container selected is passing Null value, please try again");
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            finally
            {
                obj.Close();
            }
        }

        protected bool IsValidDetails()
        {
            try
            {
                // All three fields must be non-empty. Text made only of spaces passes this check,
                // because IsNullOrEmpty does not trim.
                if (!string.IsNullOrEmpty(txtBackupName.Text) && !string.IsNullOrEmpty(txtEmail.Text) && !string.IsNullOrEmpty(txtUserName.Text))
                {
                    if (Regex.IsMatch(txtEmail.Text, @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*"))
                    {
                        // Plan names may not contain the double quote, backslash, slash, colon,
                        // asterisk, question mark, angle brackets, pipe or apostrophe.
                        if (txtBackupName.Text.Contains("\"") || txtBackupName.Text.Contains("\\") || txtBackupName.Text.Contains("/") || txtBackupName.Text.Contains(":") || txtBackupName.Text.Contains("*") || txtBackupName.Text.Contains("?") || txtBackupName.Text.Contains("<") || txtBackupName.Text.Contains(">") || txtBackupName.Text.Contains("|") || txtBackupName.Text.Contains("'"))
                        {
                            MessageBox.Show("\\ / : * ? < > | '  characters are not allowed in Plan Name", "Invalid Backup Plan Name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return false;
                        }
                        else
                        {
                            // Passing here depends on the name not already being stored as a
                            // scheduler, whether that scheduler is a backup plan or a restore
                            // plan.
                            if (!xml.IsExistsSchedulerName(txtBackupName.Text))
                            {
                                return true;
                            }
                            else
                            { 
                                MessageBox.Show("Backup plan name already exist.", "Backup Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); 
                                return false;
                            } 
                        }
                    }
                    else
                    {
                        MessageBox.Show("Please enter your email address in the format someone@example.com.", "Invalid Email", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                        return false;
                    }
            }
            else
            {
                MessageBox.Show("Please fill all the details.", "Incompleted Details", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return false;
            }
        }
            catch (Exception ex)
            {
                // Any exception during validation is shown and counts as a failed check, so the
                // wizard does not move on.
                MessageBox.Show(ex.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }
    }
}
