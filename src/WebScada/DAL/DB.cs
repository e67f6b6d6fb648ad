/*
 * Holds the webSCADA connection string, read once from the application configuration.
 */
using System.Configuration;

namespace webSCADA.DAL
{
    /// <summary>
    /// 数据库连接
    /// </summary>
    internal static class DB
    {
        internal static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["webSCADA"].ConnectionString;
    }
}
