using System.Data;
using FASTER.Application.Common;

namespace FASTER.Application.Security
{
    /// <summary>
    /// A FASTER user
    /// </summary>
    public class UserInfo
    {
        public string UserName { get; private set; }
        /// <summary>
        /// The stored, encrypted password
        /// </summary>
        public string Password { get; private set; }
        /// <summary>
        /// The user's time zone id
        /// </summary>
        public string TimeZone { get; private set; }

        private const string Select = "select user_name, password, time_zone from users where ";

        /// <summary>
        /// Gets the user by name; an unknown name fails
        /// </summary>
        public static UserInfo GetUserInfo(string userName)
        {
            return Database.Single(Select + "user_name = @p0", ExceptionResources.UserInfoGet + "UserName: " + userName, Read, userName);
        }

        /// <summary>
        /// Gets the user by id; an unknown id fails
        /// </summary>
        public static UserInfo GetUserInfoPartial(int userID)
        {
            return Database.Single(Select + "user_id = @p0", ExceptionResources.UserInfoGet + "UserID: " + userID, Read, userID);
        }

        private static UserInfo Read(IDataRecord record)
        {
            return new UserInfo
            {
                UserName = (string)record["user_name"],
                Password = (string)record["password"],
                TimeZone = (string)record["time_zone"]
            };
        }
    }
}
