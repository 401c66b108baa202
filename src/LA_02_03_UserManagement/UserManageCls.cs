/*
 * Keeps the current user in a static login record that starts out with the operating-system
 * account name, and reads that name back with empty-string fallbacks.
 */
using System;

namespace LA_02_03_UserManagement
{
    /// <summary>
    /// 用户管理:没有登录界面时,登录用户为操作系统用户
    /// </summary>
    public static class UserManageCls
    {
        public static UserLoginInfo mUserLoginInfo = new UserLoginInfo() { logedUser = new User() { Name = Environment.UserName } };

        /// <summary>
        /// 当前登录用户名
        /// </summary>
        public static string GetLoginUserName()
        {
            // Any null link in the chain, such as a record replaced without a user, yields an
            // empty string instead of an exception.
            return mUserLoginInfo?.logedUser?.Name ?? "";
        }
    }

    public class UserLoginInfo
    {
        public User logedUser;
    }

    public class User
    {
        public string Name;
    }
}
