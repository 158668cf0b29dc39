/*
 * Holds one blob's listing details as plain settable properties: name, length, last-modified text
 * and a selection flag. No property checks or changes its value, so each getter returns exactly
 * what was last assigned.
 */
using System;

namespace AzureUploader
{
    public class BlobList
    {
        string _BlobName;
        long _BlobLength;
        /// <summary>
        /// Stored as text rather than a date, so whatever format the caller supplies is returned
        /// unchanged by LastModified.
        /// </summary>
        string _LastModifiedTime;
        bool _Select;

        public String BlobName
        {
            get
            {
                return _BlobName;
            }
            set
            {
                _BlobName = value;
            }
        }
        public long BlobLength
        {
            get
            {
                return _BlobLength;
            }
            set
            {
                _BlobLength = value;
            }
        }

        public String LastModified
        {
            get
            {
                return _LastModifiedTime;
            }
            set
            {
                _LastModifiedTime = value;
            }
        }

        public bool Select
        {
            get
            {
                return _Select;
            }
            set
            {
                _Select = value;
            }
        }


    }
}
