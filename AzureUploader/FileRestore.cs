/*
 * Describes one file's restore record as a mutable object: each property reads and writes its own
 * private field directly, with no checks, defaults or links between fields, so keeping the values
 * consistent is up to the caller.
 */
using System;

namespace AzureUploader
{
    public class FileRestore
    {
        private int _RestoreId;
        private int _SchedulerId;
        private string _FilePath;
        private Boolean _IsRestored;
        /// <summary>
        /// Left unassigned, this DateTime stays DateTime.MinValue, so a record whose time was never
        /// set reads as that value rather than null.
        /// </summary>
        private DateTime _RestoredTime;
        /// <summary>
        /// Size is stored as text, so callers must parse it before any arithmetic or comparison by
        /// value.
        /// </summary>
        private string _SizeInMB;
        private DateTime _InsertTime;
        private int _RestoreCount;
        private string _RestorePath;

        public int RestoreId
        {
            get { return _RestoreId; }
            set { _RestoreId = value; }
        }
        public int SchedulerId
        {
            get { return _SchedulerId; }
            set { _SchedulerId = value; }
        }
        public string FilePath
        {
            get { return _FilePath; }
            set { _FilePath = value; }
        }
        public Boolean IsRestored
        {
            get { return _IsRestored; }
            set { _IsRestored = value; }
        }
        public DateTime RestoredTime
        {
            get { return _RestoredTime; }
            set { _RestoredTime = value; }
        }
        public string SizeInMB
        {
            get { return _SizeInMB; }
            set { _SizeInMB = value; }
        }
        public DateTime InsertTime
        {
            get { return _InsertTime; }
            set { _InsertTime = value; }
        }
        public int RestoreCount
        {
            get { return _RestoreCount; }
            set { _RestoreCount = value; }
        }
        public string RestorePath
        {
            get { return _RestorePath; }
            set { _RestorePath = value; }
        }


    }
}
