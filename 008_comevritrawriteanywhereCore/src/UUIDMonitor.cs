using System;
using System.Security.Cryptography;
using System.Text;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// The id of the current user for usage data: a UUID made from the Windows account's domain and
    /// name, the same in every run and on every read, which does not reveal the account.
    /// </summary>
    public sealed class UUIDMonitor
    {
        private static readonly UUIDMonitor instance = new UUIDMonitor();

        private UUIDMonitor()
        {
        }

        public static UUIDMonitor getInstance()
        {
            return instance;
        }

        public string getCurrentUUId()
        {
            using (MD5 md5 = MD5.Create())
            {
                string account = (Environment.UserDomainName + "\\" + Environment.UserName).ToLowerInvariant();
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(account))).ToString();
            }
        }
    }
}
