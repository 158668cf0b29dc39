/*
 * Wraps a single account name and access key in a new AccountDetails and returns it as the only
 * item of a new list.
 */
using System.Collections.Generic;

using System.Windows;
using AzureUploader;

namespace GarnoDor.Logics
{
    class Account
    {
        public List<AccountDetails> FillAccountCombo(string name, string key)
        {
            List<AccountDetails> accounts = new List<AccountDetails>();
            AccountDetails details = new AccountDetails();

            details.AccountName = name;
            details.AccessKey = key;

            accounts.Add(details);

            return accounts;
        }
    }
}
