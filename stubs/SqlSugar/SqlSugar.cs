// Stand-in for the SqlSugar data library, which no package registry here serves: a small working
// replacement with only the members that this project calls. The SQL work is handed on to Dapper.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Dapper;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    /// <summary>
    /// Kinds of database; only Sqlite has a driver here.
    /// </summary>
    public enum DbType
    {
        SqlServer,
        Sqlite
    }

    /// <summary>
    /// Where a <see cref="SqlSugarClient"/> connects.
    /// </summary>
    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }

        public DbType DbType { get; set; }
    }

    /// <summary>
    /// One connection to the database, whose queries run through Dapper.
    /// </summary>
    public class SqlSugarClient : IDisposable
    {
        private readonly IDbConnection connection;

        public SqlSugarClient(ConnectionConfig config)
        {
            if (config.DbType != DbType.Sqlite)
            {
                throw new NotSupportedException($"No driver for DbType {config.DbType}.");
            }
            connection = new SqliteConnection(config.ConnectionString);
        }

        /// <summary>
        /// All rows of the table named like <typeparamref name="T"/>.
        /// </summary>
        public SugarQueryable<T> Queryable<T>()
        {
            return SqlQueryable<T>($"SELECT * FROM [{typeof(T).Name}]");
        }

        /// <summary>
        /// The rows of the given SQL, run with the parameters added to the query.
        /// </summary>
        public SugarQueryable<T> SqlQueryable<T>(string sql)
        {
            return new SugarQueryable<T>(parameters => connection.Query<T>(sql, parameters));
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    /// <summary>
    /// A query that reads its rows when First or ToList is called, then applies Where and Select to them.
    /// </summary>
    public class SugarQueryable<T>
    {
        private readonly Func<object, IEnumerable<T>> rows;

        private object parameters;

        internal SugarQueryable(Func<object, IEnumerable<T>> rows)
        {
            this.rows = rows;
        }

        public SugarQueryable<T> AddParameters(object parameters)
        {
            this.parameters = parameters;
            return this;
        }

        public SugarQueryable<T> Where(Expression<Func<T, bool>> predicate)
        {
            var match = predicate.Compile();
            return new SugarQueryable<T>(p => rows(p).Where(match)) { parameters = parameters };
        }

        public SugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> selector)
        {
            var select = selector.Compile();
            return new SugarQueryable<TResult>(p => rows(p).Select(select)) { parameters = parameters };
        }

        /// <summary>
        /// The first row, or the default when there is none.
        /// </summary>
        public T First()
        {
            return rows(parameters).FirstOrDefault();
        }

        public T First(Expression<Func<T, bool>> predicate)
        {
            return Where(predicate).First();
        }

        public List<T> ToList()
        {
            return rows(parameters).ToList();
        }
    }
}
