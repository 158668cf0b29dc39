/*
 * Holds helper operations: storing account credentials in the Access table through Connetions,
 * appending comma-separated lines to a text file, a reversible AES string encryption whose key and
 * IV come only from the salt string, and sending an error report by SMTP. EncryptPassword and
 * DecryptPassword must derive the same key and IV in the same order to undo each other, and the
 * encrypted text travels as Base64.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GarnoDor.Logics
{
    class Functions
    {
        private Connetions objdb = new Connetions();

        public void SaveAccountDetails(string accountName, string accessKey)
        {
            // Keeps tbl_Account at one row: it inserts when the count is zero, otherwise an UPDATE
            // without WHERE rewrites every row. OleDb binds ? placeholders by position, so
            // parameter order must match column order and the names are ignored; nulls become
            // empty strings so each parameter carries a value.
            if (objdb.ExecuteScalarInt("Select count(*) from tbl_Account") == 0)
                objdb.ExecuteNonQuery("insert into tbl_Account(" +
                    "AccountName, AccessKey) Values(?, ?)",
                    new OleDbParameter("@AccountName", accountName ?? string.Empty),
                    new OleDbParameter("@AccessKey", accessKey ?? string.Empty));
            else
                objdb.ExecuteNonQuery("Update tbl_Account set AccountName=?, AccessKey=?",
                    new OleDbParameter("@AccountName", accountName ?? string.Empty),
                    new OleDbParameter("@AccessKey", accessKey ?? string.Empty));
        }

        /// <summary>
        /// Writes the first five list items as one comma-joined line, creating the file on first
        /// use; fewer than five items throw ArgumentOutOfRangeException after the file is opened,
        /// and extra items are ignored.
        /// </summary>
        public void WriteTempData(string filename, List<string> list)
        {
            if (!File.Exists(filename))
            {
                using (StreamWriter sw = File.CreateText(filename))
                {
                    sw.WriteLine(list[0] + "," + list[1] + "," + list[2] + "," + list[3] + "," + list[4]);
                }
            }
            else
            {
                using (StreamWriter sw = File.AppendText(filename))
                {
                    sw.WriteLine(list[0] + "," + list[1] + "," + list[2] + "," + list[3] + "," + list[4]);
                }
            }
        }

        public string EncryptPassword(string input, string salt)
        {
            byte[] Data = Encoding.UTF8.GetBytes(input);
            byte[] saltdata = Encoding.UTF8.GetBytes(salt);
            string data = string.Empty;

            using (AesManaged AES = new AesManaged())
            {
                // The salt string is both the derivation password and, as UTF-8 bytes, the salt,
                // which must be at least 8 bytes or the constructor throws.
                Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(salt, saltdata);
                // For AesManaged these pick a 128-bit block and a 256-bit key; the key takes the
                // first 32 derived bytes and the IV the next 16, so swapping the two GetBytes
                // calls would break decryption.
                AES.BlockSize = AES.LegalBlockSizes[0].MaxSize;
                AES.KeySize = AES.LegalKeySizes[0].MaxSize;
                AES.Key = deriveBytes.GetBytes(AES.KeySize / 8);
                AES.IV = deriveBytes.GetBytes(AES.BlockSize / 8);
                using (ICryptoTransform crypto = AES.CreateEncryptor())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, crypto, CryptoStreamMode.Write))
                        {
                            cs.Write(Data, 0, Data.Length);
                            cs.Flush();
                            cs.Close();
                            // Close writes the final padded block, so the array is read after it;
                            // MemoryStream.ToArray still works once the stream has been closed.
                            byte[] cryptByte = ms.ToArray();
                            data = Convert.ToBase64String(cryptByte);
                        }
                    }
                }
            }
            return data;
        }

        public static string DecryptPassword(string input, string salt)
        {
            // Input must be Base64 text from EncryptPassword; anything else throws
            // FormatException.
            byte[] Data = Convert.FromBase64String(input);
            byte[] saltdata = Encoding.UTF8.GetBytes(salt);
            string data = string.Empty;

            using (AesManaged AES = new AesManaged())
            {
                Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(salt, saltdata);
                AES.BlockSize = AES.LegalBlockSizes[0].MaxSize;
                AES.KeySize = AES.LegalKeySizes[0].MaxSize;
                AES.Key = deriveBytes.GetBytes(AES.KeySize / 8);
                AES.IV = deriveBytes.GetBytes(AES.BlockSize / 8);
                using (ICryptoTransform crypto = AES.CreateDecryptor())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        CryptoStream cs = new CryptoStream(ms, crypto, CryptoStreamMode.Write);
                        cs.Write(Data, 0, Data.Length);
                        cs.Flush();
                        // Close processes the final block and strips its padding; a different salt
                        // usually fails here with a CryptographicException.
                        cs.Close();
                        byte[] cryptByte = ms.ToArray();
                        data = Encoding.UTF8.GetString(cryptByte, 0, cryptByte.Length);
                    }
                }
            }
            return data;
        }

        public static bool SendException(string MailBody, string Subject)
        {
            try
            {

                #region Credentials
                string SendMailTo = "support@backup-vendor.example";
                string Host = "";
                string MailId = "";
                string MailPassword = "";
                #endregion

                #region Foreign
                Host = "smtp.office365.com";
                MailId = "error@backup-vendor.example";
                MailPassword = "<MAIL_PASSWORD>";
                #endregion
                #region MailConfiguration

                //--> Normal Text
                System.Net.Mail.AlternateView plainView = System.Net.Mail.AlternateView.CreateAlternateViewFromString(System.Text.RegularExpressions.Regex.Replace(MailBody, @"<(.|\n)*?>", string.Empty), null, "text/plain");

                //--> Html Text
                System.Net.Mail.AlternateView htmlView = System.Net.Mail.AlternateView.CreateAlternateViewFromString(MailBody, null, "text/html");


                System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage("error@backup-vendor.example", SendMailTo, Subject, MailBody);
                // The plain view is the body with every <...> tag stripped by a lazy regex, so
                // clients without HTML support still get readable text.
                mail.AlternateViews.Add(plainView);
                mail.AlternateViews.Add(htmlView);

                System.Net.Mail.SmtpClient SmtpServer = new System.Net.Mail.SmtpClient();
                SmtpServer.Host = Host;
                mail.IsBodyHtml = true;
                SmtpServer.Port = 587;
                SmtpServer.EnableSsl = true;
                SmtpServer.UseDefaultCredentials = false;
                SmtpServer.Credentials = new System.Net.NetworkCredential(MailId, MailPassword);
                SmtpServer.Send(mail);
                return true;
                #endregion
            }
            catch (Exception)
            {
                // Any failure, from building the message to sending it, is reported only as false.
                return false;
            }
        }


    }
}
