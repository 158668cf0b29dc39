/*
 * Runs a step-by-step wizard that turns one chosen storage container, a CSV list of files and a
 * schedule into a Windows scheduled task and stored scheduler records. Next moves through four
 * panels in a fixed order: container choice, schedule tabs, contact details, then summary. Each
 * step validates its input before hiding its panel and showing the next one, and Previous walks
 * back only as far as the schedule tabs. The selected container name and a CSV file under the
 * roaming application-data folder carry state between the steps. Finish registers the task first,
 * then saves a scheduler record and one file record per CSV row, and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Microsoft.WindowsAzure;
using Microsoft.Win32.TaskScheduler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GarnoDor.Logics;
using AzureUploader;

namespace GarnoDor.Dialogs
{
    public partial class BackupCreateDialog : Window
    {

        DataTable dt = new DataTable();
        /// <summary>
        /// Lists the storage containers for the stored account name and key when the tree is
        /// filled.
        /// </summary>
        AzureFunctions objazure = new AzureFunctions();
        Connetions objdb = new Connetions();
        /// <summary>
        /// Store used to read the account details, check whether a plan name is taken, and write
        /// the scheduler and file records on Finish.
        /// </summary>
        ConnectionsXml xml = new ConnectionsXml();
        /// <summary>
        /// Set only by IsContainerSelected once exactly one container is checked; CollectSummary
        /// and SchedulerSave read it later, and SchedulerSave refuses to save while it is null or
        /// empty.
        /// </summary>
        protected string SelectedContainerName;
        /// <summary>
        /// Turns the hex colour string used for the container checkbox borders into a brush.
        /// </summary>
        protected BrushConverter convert = new BrushConverter();
        
        /// <summary>
        /// Fills the container tree and shows the first panel. It sets each of the three start
        /// times ten minutes ahead of now and both recurrence counts to 1, so accepting the
        /// defaults gives a future start and an every-day or every-week interval.
        /// </summary>
        public BackupCreateDialog()
        {
            
            InitializeComponent();
            FillContainerInTreeView();
            StackContainer.Visibility = Visibility.Visible;
            datepickerD.Value = DateTime.Now.AddMinutes(10);
            datepickerW.Value = DateTime.Now.AddMinutes(10);
            datepickerO.Value = DateTime.Now.AddMinutes(10);
            txtRecurDaily.Text = "1";
            txtRecurWeekly.Text = "1";
        }
        /// <summary>
        /// Steps back one panel. Summary goes back to details, restoring Next and hiding Finish.
        /// Details goes back to the schedule tabs and hides Previous, because no branch here ever
        /// shows the container panel again.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (StackSummary.IsVisible)
            {
                StackDetails.Visibility = Visibility.Visible;
                StackSelectedFiles.Visibility = Visibility.Hidden;
                StackSummary.Visibility = Visibility.Hidden;
                btnFinish.Visibility = Visibility.Hidden;
                btnNext.Visibility = Visibility.Visible;

            }
                 
            else if (StackDetails.IsVisible)
            {
                StackSelectedFiles.Visibility = Visibility.Visible;
                StackDetails.Visibility = Visibility.Hidden;
                StackSummary.Visibility = Visibility.Hidden;
                btnFinish.Visibility = Visibility.Hidden;
                btnNext.Visibility = Visibility.Visible;
                btnPrevious.Visibility = Visibility.Hidden;

            }
            else if (StackSelectedFiles.IsVisible)
            {
                // Previous is already hidden on this step, so there is nowhere to go back to.
                return;
            }
            
        }

        /// <summary>
        /// Advances the wizard by checking which panel is visible. Only the visible panel's branch
        /// runs, so one click moves exactly one step. Any exception from a step, such as a missing
        /// CSV file, is shown in a message box and the wizard stays where that step left it.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (StackContainer.IsVisible)
                {
                    // IsContainerSelected does more than check. On success it switches to the
                    // schedule panel, shows the directory dialog modally and records the container
                    // name, so the CSV below is read only after that dialog has closed.
                    if (IsContainerSelected())
                    {
                        lblContainer.Content = SelectedContainerName;

                        // If this read throws, the panels have already been switched by
                        // IsContainerSelected. The catch below shows the error while the schedule
                        // panel is visible.
                        string[] lines = System.IO.File.ReadAllLines(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\T Box\Logs\Temp.csv");
                        if (lines.Length > 0)
                        {
                            for (int i = 0; i < lines.Length; i++)
                            {
                                string[] fileattri = lines[i].Split(',');
                                if (fileattri.Length > 0)
                                {
                                    // Only the first comma-separated column, the file path, is
                                    // listed. For example, a row "C:\data\a.txt,False,x,12.5"
                                    // shows "C:\data\a.txt".
                                    listShowSelected.Items.Add(fileattri[0]);
                                }                                
                            }
                        }

                    }
                } // check if container selected
                else if (StackSelectedFiles.IsVisible)
                {
                    // The selected tab's header text decides which inputs are checked. The headers
                    // must read exactly "Once", "Daily" or "Weekly", or no check runs and the
                    // wizard moves on.
                    var tcItem = this.TabControl1.SelectedItem as TabItem;
                    if (tcItem.Header.ToString() == "Once")
                    {
                        if (string.IsNullOrEmpty(datepickerO.Text))
                        {
                            System.Windows.MessageBox.Show("Please select recurring interval", "No option selected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                            return;
                        }
                    }
                    else if (tcItem.Header.ToString() == "Daily")
                    {
                        if (string.IsNullOrEmpty(txtRecurDaily.Text))
                        {
                            System.Windows.MessageBox.Show("Please select recurring interval", "No option selected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                            return;
                        }
                        if (string.IsNullOrEmpty(datepickerD.Text))
                        {
                            System.Windows.MessageBox.Show("Please select recurring interval", "No option selected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                            return;
                        }
                    }
                    else if (tcItem.Header.ToString() == "Weekly")
                    {
                        // A weekly plan needs at least one day ticked, which means GetWeekDays
                        // never returns an empty set by the time the task is built.
                        if (!(cbSunday.IsChecked.Value || cbMonday.IsChecked.Value || cbTuesday.IsChecked.Value || cbWednesday.IsChecked.Value || cbThursday.IsChecked.Value || cbFriday.IsChecked.Value || cbSaturday.IsChecked.Value))
                        {
                            System.Windows.MessageBox.Show("Please select day(s)", "No day selected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                            return;
                        }
                        if (string.IsNullOrEmpty(txtRecurWeekly.Text))
                        {
                            System.Windows.MessageBox.Show("Please select recurring interval", "No option selected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                            return;
                        }
                        if (string.IsNullOrEmpty(datepickerW.Text))
                        {
                            System.Windows.MessageBox.Show("Please select recurring interval", "No option selected", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                            return;
                        }
                    }               
                    
                    StackSelectedFiles.Visibility = Visibility.Hidden;
                    StackDetails.Visibility = Visibility.Visible;
                    btnPrevious.Visibility = Visibility.Visible;
                }
                else if (StackDetails.IsVisible)
                {
                    // IsValidDetails shows its own message on failure, so nothing else is needed
                    // when it returns false.
                    if (IsValidDetails())
                    {
                        CollectSummary();
                        StackDetails.Visibility = Visibility.Hidden;
                        StackSummary.Visibility = Visibility.Visible;
                        btnFinish.Visibility = Visibility.Visible;
                        // Next stays visible on the summary, but no branch above handles the
                        // summary panel, so pressing it there does nothing.
                        btnNext.Visibility = Visibility.Visible;
                        btnPrevious.Visibility = Visibility.Visible;
                    } // check whether validation completed
                } // show summary
                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Creates the scheduled task and then saves the records. The window closes after either
        /// outcome, because both helpers catch their own exceptions and return false instead of
        /// throwing.
        /// </summary>
        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The task is registered before anything is saved. If SchedulerSave then fails,
                // the registered task stays in place and only the error message is shown.
                if (SchedulerCreate()) // to insert task schedule
                {
                    if (SchedulerSave()) // to save scheduler details
                    {
                        System.Windows.MessageBox.Show("Schedule is created successfully.", "Scheduler Confirmation", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Scheduler could not created, please contact to ZENMEZO support.", "Scheduler Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Scheduler could not created, please contact to ZENMEZO support.", "Scheduler Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
                this.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds and registers a Windows scheduled task for the selected tab. It returns false
        /// after showing the message when any step throws, for example when the recurrence text is
        /// not a number or is above 32767 for Int16.
        /// </summary>
        public bool SchedulerCreate()
        {
            try
            {
                var tcItem = this.TabControl1.SelectedItem as TabItem;
                if (tcItem.Header.ToString() == "Daily")
                {

                    // For example, "3" becomes 3, while "abc" throws a FormatException that is
                    // caught below and makes the method return false.
                    Int16 taskinterval = Convert.ToInt16(txtRecurDaily.Text);
                    // Every branch builds the same definition apart from its trigger. The action
                    // runs the uploader with the argument formed from the plan name and
                    // "/BackupFile", so "Nightly" gives "Nightly/BackupFile". Since IsValidDetails
                    // rejects '/' and spaces in names, the first '/' marks where the name ends.
                    // The task is registered under the plan name with CreateOrUpdate, so a task
                    // with that name is replaced.
                    using (TaskService ts = new TaskService())
                    { 
                    // Create a new task definition and assign properties
                    TaskDefinition td = ts.NewTask();
                    td.RegistrationInfo.Description = "T Box Backup Tool Backup Plan";
                    // S4U lets the task run whether or not the user is logged on without storing a
                    // password, and LUA keeps it at normal, non-elevated rights.
                    td.Principal.UserId = Environment.UserDomainName + "\\" + Environment.UserName;
                    td.Principal.RunLevel = TaskRunLevel.LUA;
                    td.Principal.LogonType = TaskLogonType.S4U;
                    // Parallel lets a new run start even if the previous run of the same plan is
                    // still going.
                    td.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;                    

                    // Create a daily trigger
                    DailyTrigger dt = new DailyTrigger();
                    dt.StartBoundary = Convert.ToDateTime(datepickerD.Value);
                    // A value of 2 makes the trigger fire every other day, starting at the chosen
                    // time.
                    dt.DaysInterval = taskinterval;
                    td.Triggers.Add(dt);

                    //Create an action that will launch Azure Backup exe whenever the trigger fires
                    td.Actions.Add(new ExecAction(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\T Box\Uploader\bin\ZenmezoAzureBackup.exe", txtBackupName.Text + "/BackupFile", null));
                    
                     // Register the task in the root folder of the local machine
                    ts.RootFolder.RegisterTaskDefinition(txtBackupName.Text, td, TaskCreation.CreateOrUpdate, Environment.UserDomainName + "\\" + Environment.UserName, null, TaskLogonType.S4U);
                    }
                }
                else if (tcItem.Header.ToString() == "Weekly")
                {
                    Int16 taskinterval = Convert.ToInt16(txtRecurWeekly.Text);
                    using (TaskService ts = new TaskService())
                    { 
                    // Create a new task definition and assign properties
                    TaskDefinition td = ts.NewTask();
                    td.RegistrationInfo.Description = "T Box Backup Tool Backup Plan";
                    td.Principal.UserId = Environment.UserDomainName + "\\" + Environment.UserName;
                    td.Principal.RunLevel = TaskRunLevel.LUA;
                    td.Principal.LogonType = TaskLogonType.S4U;
                    td.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;
                    

                    // Create a weekly trigger
                    WeeklyTrigger wkly = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1);
                    // The Sunday and interval passed to the constructor are placeholders that the
                    // next two lines overwrite.
                    wkly.StartBoundary = Convert.ToDateTime(datepickerW.Value);
                    wkly.WeeksInterval = taskinterval;
                    // For example, Monday and Friday ticked gives Monday | Friday, and with an
                    // interval of 2 the task fires on those days every second week.
                    wkly.DaysOfWeek = GetWeekDays();
                    td.Triggers.Add(wkly);

                    //Create an action that will launch Azure Backup exe whenever the trigger fires
                    td.Actions.Add(new ExecAction(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\T Box\Uploader\bin\ZenmezoAzureBackup.exe", txtBackupName.Text + "/BackupFile", null));

                    // Register the task in the root folder of the local machine
                    ts.RootFolder.RegisterTaskDefinition(txtBackupName.Text, td, TaskCreation.CreateOrUpdate, Environment.UserDomainName + "\\" + Environment.UserName, null, TaskLogonType.S4U);
                    
                    }
                }
                else if (tcItem.Header.ToString() == "Once")
                {
                    using (TaskService ts = new TaskService())
                    { 
                    // Create a new task definition and assign properties
                    TaskDefinition td = ts.NewTask();
                    td.RegistrationInfo.Description = "T Box Backup Tool Backup Plan";
                    td.Principal.UserId = Environment.UserDomainName + "\\" + Environment.UserName;
                    td.Principal.RunLevel = TaskRunLevel.LUA;
                    td.Principal.LogonType = TaskLogonType.S4U;
                    td.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;

                    // Create a trigger that will fire the task once at the selected time
                    td.Triggers.Add(new TimeTrigger() { StartBoundary = Convert.ToDateTime(datepickerO.Value) });


                    //Create an action that will launch Azure Backup exe whenever the trigger fires
                    td.Actions.Add(new ExecAction(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\T Box\Uploader\bin\ZenmezoAzureBackup.exe", txtBackupName.Text + "/BackupFile", null));

                    // Register the task in the root folder of the local machine
                    ts.RootFolder.RegisterTaskDefinition(txtBackupName.Text, td, TaskCreation.CreateOrUpdate, Environment.UserDomainName + "\\" + Environment.UserName, null, TaskLogonType.S4U);

                    }
                }
                // If the tab header matches none of the three names, nothing is registered and
                // true is still returned.
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Writes the scheduler record for the chosen container, then one file record per CSV row.
        /// It returns false, after a message, when no container name is set, when the store does
        /// not return a positive id, or when an exception is thrown.
        /// </summary>
        public bool SchedulerSave()
        {
            // This window is created here but not shown in this method, and is closed on the way
            // out so that it does not keep the application running.
            MainWindow mm = new MainWindow();
            try
            {
                if (!string.IsNullOrEmpty(SelectedContainerName))
                {
                    int schedulerId;

                    Scheduler obj = new Scheduler
                    {
                        SchedulerName = txtBackupName.Text,
                        MailId = txtEmail.Text,
                        ContactName = txtUserName.Text,
                        ContainerName = SelectedContainerName,
                        Type = "BackupFile",
                        CreateDate = DateTime.Now,
                        Active = true

                    };
                    // A positive return is taken as the new scheduler's id; zero or less counts as
                    // a failed insert.
                    schedulerId = xml.InsertNewScheduler(obj);
                    if (schedulerId > 0)
                    {
                        // InsertFiles catches and shows its own errors, so true is returned here
                        // even if some file rows were not written.
                        InsertFiles(schedulerId); // to insert files into database
                        return true;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Scheduler ID is null", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Container selected is passing Null value, please try again");
                    return false;
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            finally
            {
                mm.Close();
            }
        }

        /// <summary>
        /// Re-reads the same CSV the container step listed and inserts one upload record per row
        /// under the given scheduler id. Each record starts with an upload count of zero and the
        /// current time for both its insert and upload times.
        /// </summary>
        public void InsertFiles(int schedulerId)
        {
            try
            {
                string[] lines = System.IO.File.ReadAllLines(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\T Box\Logs\Temp.csv");
                if (lines.Length > 0)
                {
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // Columns are read by position: 0 is the path, 1 must parse as a boolean
                        // for the uploaded flag, and 3 is kept as the size text, while column 2 is
                        // not read. For example, "C:\data\a.txt,False,x,12.5" gives IsUploaded
                        // false and SizeInMB "12.5".
                        string[] fileattri = lines[i].Split(',');
                        if (fileattri.Length > 0)
                        {
                            FileUpload fup = new FileUpload
                            {                                
                                FilePath = fileattri[0],
                                SchedulerId = schedulerId,
                                IsUploaded = Convert.ToBoolean(fileattri[1]),
                                InsertTime = DateTime.Now,
                                SizeInMB = fileattri[3],
                                UploadCount = 0,
                                UploadTime = DateTime.Now
                            };
                            // Each row is inserted as soon as it is parsed, so rows earlier in the
                            // file are already stored if a later row fails.
                            xml.InsertNewFileUpload(fup);
                        }                       
                    }
                }
            }
            catch (Exception ex)
            {
                // A row with fewer than four columns, or with a second column that is not "True"
                // or "False", throws here. The remaining rows are then skipped.
                System.Windows.MessageBox.Show(ex.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Error); 
            }
        }
        
        /// <summary>
        /// Rebuilds the container tree from the storage account stored in the local store, with one
        /// checkbox per container. If no account details are found, a message is shown and the tree
        /// keeps whatever it held before.
        /// </summary>
        private void FillContainerInTreeView()
        {
            try
            {
                AccountDetails acc = xml.GetAccountDetails();
                if (acc != null)
                {                    
                    List<string> containerList = objazure.GetAllContainers(acc.AccountName, acc.AccessKey);
                    // Clearing first lets this method run again after a new container is created
                    // without listing any container twice.
                    treeContainer.Items.Clear();
                    for (int i = 0; i < containerList.Count; i++)
                    {
                        // The header must stay a CheckBox whose content is the container name,
                        // because IsContainerSelected casts each header back to CheckBox and reads
                        // its content.
                        TreeViewItem item = new TreeViewItem
                        {
                            Header = new CheckBox
                            {
                                FontStyle = FontStyles.Normal,
                                BorderBrush = convert.ConvertFromString("#FF00AAEB") as System.Windows.Media.Brush,
                                BorderThickness = new Thickness(1),
                                FontSize = 14,
                                FontWeight = FontWeights.Bold,
                                Content = containerList[i]
                            }
                        };
                        treeContainer.Items.Add(item);                        
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Azure account details not found", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Accepts exactly one checked container. Zero or more than one shows a message and returns
        /// false, leaving the wizard on the container panel.
        /// </summary>
        private bool IsContainerSelected()
        {
            try
            {
                ItemCollection itemCollection = treeContainer.Items;
                List<string> SelectedContainer = new List<string>();

                foreach (TreeViewItem treeItem in itemCollection)
                {
                    CheckBox c = (CheckBox)treeItem.Header;
                    if (c.IsChecked.Value)
                    {
                        SelectedContainer.Add(c.Content.ToString());
                    }
                }
                if (SelectedContainer.Count == 1)
                {
                    // The panels are switched before the directory dialog opens, so the schedule
                    // tabs are already showing behind it.
                    StackContainer.Visibility = Visibility.Hidden;
                    StackSelectedFiles.Visibility = Visibility.Visible;
                    // The dialog is modal, so execution stops here until it closes, and only then
                    // is the container name recorded.
                    BackupDirectoryForm dirForm = new BackupDirectoryForm(SelectedContainer[0]);
                    dirForm.ShowDialog();
                    SelectedContainerName = SelectedContainer[0];
                    return true;
                }
                else if (SelectedContainer.Count > 1)
                {
                    System.Windows.MessageBox.Show("Please select only 1 Container.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    return false;
                }
                else
                {
                    System.Windows.MessageBox.Show("Please select a container.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    return false;
                }
                                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return false;
            }
        }

        /// <summary>
        /// Copies the entered details and schedule into the summary labels. It reads the same tab
        /// header strings that SchedulerCreate later uses to choose the trigger.
        /// </summary>
        public void CollectSummary()
        {
            try
            {
                lblBackupName.Content = txtBackupName.Text;
                lblEmailID.Content = txtEmail.Text;
                lblName.Content = txtUserName.Text;
                lblSelectedContainer.Content = SelectedContainerName;
                var tcItem = this.TabControl1.SelectedItem as TabItem;
                lblBackupType.Content = tcItem.Header.ToString();
                if (tcItem.Header.ToString() == "Once")
                {
                    // A one-time plan has no recurrence, so a fixed "0 times" is shown.
                    lblRecur.Content = "0 times";
                    lblStartDate.Content = datepickerO.Value.ToString();
                    
                }
                else if (tcItem.Header.ToString() == "Daily")
                {
                    lblRecur.Content = txtRecurDaily.Text + " day(s)";
                    lblStartDate.Content = datepickerD.Value.ToString();
                }
                else if (tcItem.Header.ToString() == "Weekly")
                {                    
                    // The flags enum prints its set days separated by commas, for example "2
                    // week(s) on: Monday, Friday".
                    lblRecur.Content = txtRecurWeekly.Text + " week(s) on: " + GetWeekDays().ToString();
                    lblStartDate.Content = datepickerW.Value.ToString();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Combines the ticked day checkboxes into one flags value. Sunday is assigned directly
        /// because it is checked first, when the set is still empty, and every later day is OR-ed
        /// in. With nothing ticked the result is 0.
        /// </summary>
        public DaysOfTheWeek GetWeekDays()
        {
            DaysOfTheWeek taskDays = 0;
            
            if (cbSunday.IsChecked.Value)
            {
                taskDays = DaysOfTheWeek.Sunday;
            }
            if (cbMonday.IsChecked.Value)
            {
                taskDays |= DaysOfTheWeek.Monday;
            }
            if (cbTuesday.IsChecked.Value)
            {
                taskDays |= DaysOfTheWeek.Tuesday;
            }
            if (cbWednesday.IsChecked.Value)
            {
                taskDays |= DaysOfTheWeek.Wednesday;
            }
            if (cbThursday.IsChecked.Value)
            {
                taskDays |= DaysOfTheWeek.Thursday;
            }
            if (cbFriday.IsChecked.Value)
            {
                taskDays |= DaysOfTheWeek.Friday;
            }
            if (cbSaturday.IsChecked.Value)
            {
                taskDays |= DaysOfTheWeek.Saturday;
            }
            return taskDays;
        }

        /// <summary>
        /// Checks, in order, that the name, email and contact name are filled in, that the email
        /// matches an address pattern, that the name has no spaces or forbidden characters, and
        /// that no plan with that name is already stored. It stops at the first failure, showing a
        /// message and returning false.
        /// </summary>
        protected bool IsValidDetails()
        {
            try
            {
                if (!string.IsNullOrEmpty(txtBackupName.Text) && !string.IsNullOrEmpty(txtEmail.Text) && !string.IsNullOrEmpty(txtUserName.Text))
                {
                    if (System.Text.RegularExpressions.Regex.IsMatch(txtEmail.Text, @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*"))
                    {

                        // These are characters that Windows does not allow in file names, plus the
                        // single quote; the name is later used as the scheduled task's name.
                        bool filenameval = txtBackupName.Text.Contains('\"') || txtBackupName.Text.Contains(@"\")
                          || txtBackupName.Text.Contains("/") || txtBackupName.Text.Contains(":")
                          || txtBackupName.Text.Contains("*") || txtBackupName.Text.Contains("?") || txtBackupName.Text.Contains("<")
                          || txtBackupName.Text.Contains(">") || txtBackupName.Text.Contains("|") || txtBackupName.Text.Contains("'");

                        // The space check runs first, so a name such as "my:plan" is reported for
                        // its space before its colon.
                        if (txtBackupName.Text.Contains(' '))
                        {
                            System.Windows.MessageBox.Show("Space not allowed in Plan Name", "Invalid Backup Plan Name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return false;
                        }
                            
                        else if (filenameval == true)
                        {
                            System.Windows.MessageBox.Show(@"\ / : * ? < > | '  characters are not allowed in Plan Name", "Invalid Backup Plan Name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return false;
                        }
                        // Uniqueness is checked against the stored scheduler names only;
                        // SchedulerCreate itself replaces any task with the same name.
                        if (xml.IsExistsSchedulerName(txtBackupName.Text))
                        {
                            System.Windows.MessageBox.Show("Backup plan name already exist.", "Backup Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Please enter your email address in the format someone@example.com.", "Invalid Email", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                        return false;
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Please fill all the details.", "Incompleted Details", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    return false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Exception", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        
        /// <summary>
        /// Opens the new-container dialog owned by this window and waits for it to close.
        /// </summary>
        private void btnCreateNewContainer_Click(object sender, RoutedEventArgs e)
        {
            ContainerCreateNewDialog cterCreate = new ContainerCreateNewDialog();
            cterCreate.Owner = this;
            cterCreate.ShowDialog();
            // Refreshes the tree so a newly created container appears. This also clears any
            // checkbox the user had ticked before.
            FillContainerInTreeView();            
        }

    }
}
