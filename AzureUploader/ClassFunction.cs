/*
 * Declares a class whose only member is an empty parameterless constructor, so creating one sets
 * up no state.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.Security.Cryptography;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace AzureUploader
{
    /// <summary>
    /// Without an access modifier the class is internal, usable only inside this assembly.
    /// </summary>
    class ClassFunction
    {
        public ClassFunction()
        {
        }

    }
}
