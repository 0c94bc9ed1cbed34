/*
 * Opens a SQLite connection from the Default connection string as resolved for the current tenant.
 * It also configures Dapper globally so that Guid values are written and read as TEXT. The static
 * constructor runs once before the type is first used, so the Guid mapping is in place before any
 * query made through this provider.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.Sqlite;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;

namespace Weltenex.Saas.Data
{
    /// <summary>
    /// Opens the current tenant's Default database (SQLite); Guids are kept as TEXT.
    /// </summary>
    public class SaasDbConnectionProvider : ITransientDependency
    {
        private readonly IConnectionStringResolver _connectionStringResolver;

        static SaasDbConnectionProvider()
        {
            // Removing Dapper's built-in Guid mappings lets the text handler below take over for
            // Guid.
            SqlMapper.RemoveTypeMap(typeof(Guid));
            SqlMapper.RemoveTypeMap(typeof(Guid?));
            SqlMapper.AddTypeHandler(new GuidTextHandler());
        }

        public SaasDbConnectionProvider(IConnectionStringResolver connectionStringResolver)
        {
            _connectionStringResolver = connectionStringResolver;
        }

        public async Task<SqliteConnection> OpenAsync()
        {
            // The caller owns the returned open connection and must dispose it.
            var connection = new SqliteConnection(await _connectionStringResolver.ResolveAsync("Default"));
            await connection.OpenAsync();
            return connection;
        }

        private class GuidTextHandler : SqlMapper.TypeHandler<Guid>
        {
            public override void SetValue(IDbDataParameter parameter, Guid value)
            {
                // Writes the lowercase hyphenated 36-character form. Lookups compare text, so
                // stored ids must be in this same form.
                parameter.Value = value.ToString();
            }

            public override Guid Parse(object value)
            {
                // Expects a string column value; any other type fails the cast.
                return Guid.Parse((string)value);
            }
        }
    }
}
