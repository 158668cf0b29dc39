/*
 * Carries one file's upload state as a mutable object keyed by FileID and SchedulerId; every
 * property is a direct pass-through to its private field with no validation.
 */
using System;

namespace AzureUploader
{
    public class FileUpload
    {
        private int _FileID;
        private int _SchedulerId;
        private string _FilePath;
        /// <summary>
        /// A new instance starts with this false and UploadCount at 0; nothing here updates one
        /// when the other changes.
        /// </summary>
        private Boolean _IsUploaded;
        private DateTime _UploadTime;
        /// <summary>
        /// Kept as a string, not a number, so sizes must be parsed before summing or comparing
        /// them.
        /// </summary>
        private string _SizeInMB;
        private DateTime _InsertTime;
        private int _UploadCount;

        public int FileID
        {
            get { return _FileID; }
            set { _FileID = value; }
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
        public Boolean IsUploaded
        {
            get { return _IsUploaded; }
            set { _IsUploaded = value; }
        }
        public DateTime UploadTime
        {
            get { return _UploadTime; }
            set { _UploadTime = value; }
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
        public int UploadCount
        {
            get { return _UploadCount; }
            set { _UploadCount = value; }
        }
    }
}
