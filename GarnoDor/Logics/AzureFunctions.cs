using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace GarnoDor.Logics
{
    /// <summary>
    /// The container calls of the dialogs. Each call builds the account from the given name and
    /// key, as ContainerSizeDialog.CheckContainerSize does.
    /// </summary>
    class AzureFunctions
    {
        /// <summary>
        /// The BlobEndpoint setting, when set, points the account at another blob service, such
        /// as the storage emulator on this machine; else this is empty.
        /// </summary>
        public static string BlobEndpoint(string accountName)
        {
            string blobEndpoint = ConfigurationManager.AppSettings["BlobEndpoint"];
            return string.IsNullOrEmpty(blobEndpoint) ? string.Empty : ";BlobEndpoint=" + blobEndpoint + "/" + accountName;
        }

        private CloudBlobClient GetClient(string accountName, string accessKey)
        {
            string accountString = "DefaultEndpointsProtocol=https;AccountName=" + accountName + ";AccountKey=" + accessKey + BlobEndpoint(accountName);
            return CloudStorageAccount.Parse(accountString).CreateCloudBlobClient();
        }

        public List<string> GetAllContainers(string accountName, string accessKey)
        {
            return GetAllContainersOneByOne(accountName, accessKey).ToList();
        }

        /// <summary>
        /// Yields each name as the listing reaches it, so a caller can show the first containers
        /// before the listing ends.
        /// </summary>
        public IEnumerable<string> GetAllContainersOneByOne(string accountName, string accessKey)
        {
            foreach (CloudBlobContainer container in GetClient(accountName, accessKey).ListContainers())
            {
                yield return container.Name;
            }
        }

        public bool IsContainerExist(string accountName, string accessKey, string containerName)
        {
            return GetClient(accountName, accessKey).GetContainerReference(containerName).Exists();
        }

        public void CreateContainer(string accountName, string accessKey, string containerName)
        {
            GetClient(accountName, accessKey).GetContainerReference(containerName).Create();
        }

        public void DeleteContainers(string accountName, string accessKey, List<string> containerNames)
        {
            CloudBlobClient client = GetClient(accountName, accessKey);
            foreach (string containerName in containerNames)
            {
                client.GetContainerReference(containerName).Delete();
            }
        }
    }
}
