/*
 * Pairs an SQLite data source with its password; the class only stores the two values given to its
 * constructor, and DefaultPassword is a shared static value for callers that have no password of
 * their own.
 */
namespace LA_02_00_DataAccessLib
{
    /// <summary>
    /// SQLite文件及其密码
    /// </summary>
    public class SqlitePara
    {
        /// <summary>
        /// 未指定密码时使用的默认密码
        /// </summary>
        public static readonly string DefaultPassword = "<SQLITE_PASSWORD>";

        public string DataSource;
        public string Password;

        public SqlitePara(string dataSource, string password)
        {
            DataSource = dataSource;
            Password = password;
        }
    }
}
