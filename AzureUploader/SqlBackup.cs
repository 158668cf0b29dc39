/*
 * Makes a full backup of each user database on one SQL Server instance through SMO and returns the
 * backup file names for Program to upload. The four system databases are skipped, and the backups
 * run one after another.
 */
using Microsoft.SqlServer.Management.Smo;
using System;
using System.Collections.Generic;

namespace AzureUploader
{
    class SqlBackup
    {
        public static List<String> CreateBackup(String serverName)
        {
            //List of store backup file
            List<String> filenames = new List<String>();
            Microsoft.SqlServer.Management.Smo.Server srvr = new Microsoft.SqlServer.Management.Smo.Server(serverName);

            foreach (Database dbase in srvr.Databases)
            {
                try
                {
                    if (dbase.Name != "master" && dbase.Name != "model" && dbase.Name != "msdb" && dbase.Name != "tempdb")
                    {
                        // Month-day-year naming means a second run on the same day reuses the file
                        // name.
                        String backupFileName = dbase.Name+"-"+DateTime.Now.Month+"-"+DateTime.Now.Day+"-"+DateTime.Now.Year+ ".bak";

                        Microsoft.SqlServer.Management.Smo.Backup bk = new Microsoft.SqlServer.Management.Smo.Backup();

                        bk.Action = Microsoft.SqlServer.Management.Smo.BackupActionType.Database;

                        bk.Database = dbase.Name;

                        // A bare file name, so the server writes it into its own default backup
                        // folder.
                        Microsoft.SqlServer.Management.Smo.BackupDeviceItem bdi = new Microsoft.SqlServer.Management.Smo.BackupDeviceItem(backupFileName, Microsoft.SqlServer.Management.Smo.DeviceType.File);

                        bk.Devices.Add(bdi);

                        bk.BackupSetName = "DatabaseBackup";

                        bk.BackupSetDescription = "Test of backup sql server database";

                        bk.ExpirationDate = DateTime.Today.AddDays(100);

                        // With Initialize false, a same-day run appends a new backup set to the
                        // existing file instead of overwriting it.
                        bk.Initialize = false;

                        bk.SqlBackup(srvr);
                        bk.Wait();
                        filenames.Add(backupFileName);
                    }
                }
                catch(Exception)
                {
                    // The first database that fails ends the run with its error, which Main mails,
                    // rather than a partial list passed on as if complete.
                    throw;
                }
            }
            return filenames;
        }

    }
}
