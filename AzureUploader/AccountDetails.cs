/*
 * Holds an account's Id, name and access key as plain get/set properties over private fields, with
 * no validation, so null or empty strings pass through unchanged.
 */
namespace AzureUploader
{
    public class AccountDetails
    {
        private int _Id;
        private string _AccountName;
        private string _AccessKey;
        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }
        public string AccountName
        {
            get { return _AccountName; }
            set { _AccountName = value; }
        }
        public string AccessKey
        {
            get { return _AccessKey; }
            set { _AccessKey = value; }
        }
    }
}
