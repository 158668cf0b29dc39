/*
 * Records totals for one scheduler run as a mutable object; the class has no access modifier, so
 * it is internal and usable only inside this assembly, and its properties pass straight through to
 * private fields.
 */
using System;

namespace AzureUploader
{
    class UploadHistory
    {
        private int _HistoryId;
        private int _SchedulerId;
        /// <summary>
        /// File counts are doubles, not integers, so they accept fractional values and callers may
        /// need to convert them back for whole-number use.
        /// </summary>
        private double _TotalScanFiles;
        private double _TotalUploadFiles;
        private double _FailedFiles;
        private double _ScanSizeInMB;
        private double _UploadSizeInMB;
        /// <summary>
        /// Start and end dates are independent; nothing here checks that EndDate is not earlier
        /// than StartDate.
        /// </summary>
        private DateTime _StartDate;
        private DateTime _EndDate;

        public int HistoryId
        {
            get { return _HistoryId; }
            set { _HistoryId = value; }
        }
        public int SchedulerId
        {
            get { return _SchedulerId; }
            set { _SchedulerId = value; }
        }
        public double TotalScanFiles
        {
            get { return _TotalScanFiles; }
            set { _TotalScanFiles = value; }
        }
        public double TotalUploadFiles
        {
            get { return _TotalUploadFiles; }
            set { _TotalUploadFiles = value; }
        }
        public double FailedFiles
        {
            get { return _FailedFiles; }
            set { _FailedFiles = value; }
        }
        public double ScanSizeInMB
        {
            get { return _ScanSizeInMB; }
            set { _ScanSizeInMB = value; }
        }
        public double UploadSizeInMB
        {
            get { return _UploadSizeInMB; }
            set { _UploadSizeInMB = value; }
        }
        public DateTime StartDate
        {
            get { return _StartDate; }
            set { _StartDate = value; }
        }
        public DateTime EndDate
        {
            get { return _EndDate; }
            set { _EndDate = value; }
        }


    }
}
