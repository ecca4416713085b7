using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;
using Csla;
using FASTER.Application.Security;

namespace FASTER.MembershipProvider
{
    /// <summary>
    /// Checks FASTER users' passwords. An encrypted password is stored as base64 of the 16-byte IV followed by the
    /// AES (CBC) cipher text, with the key in the configuration file's PasswordKey (base64)
    /// </summary>
    public class ZENNOTIAMembershipProvider
    {
        private readonly MembershipPasswordFormat _passwordFormat;

        public ZENNOTIAMembershipProvider(MembershipPasswordFormat passwordFormat)
        {
            _passwordFormat = passwordFormat;
        }

        /// <summary>
        /// Gives the plain text of a stored password
        /// </summary>
        public string UnEncodePassword(string encodedPassword)
        {
            if (_passwordFormat == MembershipPasswordFormat.Clear)
            {
                return encodedPassword;
            }
            byte[] data = Convert.FromBase64String(encodedPassword);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(ConfigurationManager.AppSettings["PasswordKey"]);
                aes.IV = data.Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
        }

        /// <summary>
        /// True when the password matches the stored one; the user is then signed in for the whole process
        /// </summary>
        public bool ValidateUser(string userName, string password)
        {
            UserInfo user = UserInfo.GetUserInfo(userName);
            if (UnEncodePassword(user.Password) != password)
            {
                return false;
            }
            ApplicationContext.User = new ZENNOTIAPrincipal(new ZENNOTIAIdentity(user.UserName));
            return true;
        }
    }
}
