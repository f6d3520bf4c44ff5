using SqlSugar;

namespace HH.Project.Data
{
    /// <summary>
    /// 数据库上下文
    /// </summary>
    public class SqlSugarContext
    {
        /// <summary>
        /// The database's connection settings, set from the settings at start.
        /// </summary>
        public static ConnectionConfig Config { get; set; }

        /// <summary>
        /// A new client on the database, for one using block.
        /// </summary>
        public SqlSugarClient DbContext { get; } = new SqlSugarClient(Config);
    }
}
