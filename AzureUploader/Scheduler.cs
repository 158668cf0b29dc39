/*
 * Holds one scheduler's settings as a mutable object whose properties read and write private
 * fields directly, without checks, so any string, including null, is accepted for each text field.
 */
using System;

namespace AzureUploader
{
    public class Scheduler
    {
        private int _SchedulerId;
        private string _SchedulerName;
        private string _MailId;
        private string _ContactName;
        private string _ContainerName;
        /// <summary>
        /// Type is free text; nothing here restricts it to a set of values, so callers comparing it
        /// must match the exact spelling and case.
        /// </summary>
        private string _Type;
        private DateTime _CreateDate;
        /// <summary>
        /// A new instance starts inactive, since Boolean defaults to false, until Active is set.
        /// </summary>
        private Boolean _Active;


        public int SchedulerId
        {
            get { return _SchedulerId; }
            set { _SchedulerId = value; }
        }
        public string SchedulerName
        {
            get { return _SchedulerName; }
            set { _SchedulerName = value; }
        }
        public string MailId
        {
            get { return _MailId; }
            set { _MailId = value; }
        }
        public string ContactName
        {
            get { return _ContactName; }
            set { _ContactName = value; }
        }
        public string ContainerName
        {
            get { return _ContainerName; }
            set { _ContainerName = value; }
        }
        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
        public DateTime CreateDate
        {
            get { return _CreateDate; }
            set { _CreateDate = value; }
        }
        public Boolean Active
        {
            get { return _Active; }
            set { _Active = value; }
        }
    }
}
