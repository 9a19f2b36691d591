// Stand-in for SQL Server on non-Windows builds (EF Core's SqlServer provider dies under Mono):
// UseSqlServer opens the SQLite file <Database>.db in SQLSERVER_STANDIN_DIR (default: the local
// application data folder's SqlServerStandIn), built from the launcher's src/Data/schema.sql and the
// sample rows in stubs/SqlServer/sample-data.sql by stubs/start.sh. Three-part names such as
// [Precision_App_Config].[dbo].[x] become plain ones; a missing database file throws the
// SqlException that SQL Server gives for a server that can't be reached.
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerDbContextOptionsExtensions
    {
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            var database = new DbConnectionStringBuilder { ConnectionString = connectionString }["Database"].ToString();
            var folder = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_DIR") is { Length: > 0 } dir
                ? dir
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SqlServerStandIn");
            var file = Path.Combine(folder, database + ".db");
            return optionsBuilder
                .UseSqlite($"Data Source={file}")
                .AddInterceptors(new SqlServerStandInInterceptor(file), new ThreePartNameInterceptor());
        }
    }

    internal class SqlServerStandInInterceptor : DbConnectionInterceptor
    {
        private readonly string _file;

        public SqlServerStandInInterceptor(string file) => _file = file;

        public override InterceptionResult ConnectionOpening(DbConnection connection, ConnectionEventData eventData, InterceptionResult result)
        {
            ThrowWhenMissing();
            return result;
        }

        public override Task<InterceptionResult> ConnectionOpeningAsync(DbConnection connection, ConnectionEventData eventData, InterceptionResult result, CancellationToken cancellationToken = default)
        {
            ThrowWhenMissing();
            return Task.FromResult(result);
        }

        private void ThrowWhenMissing()
        {
            if (!File.Exists(_file))
                throw new SqlException("A network-related or instance-specific error occurred while establishing a connection to SQL Server. " +
                                       "The server was not found or was not accessible. (stand-in database " + _file + " is missing)");
        }
    }

    internal class ThreePartNameInterceptor : DbCommandInterceptor
    {
        private static readonly Regex DatabaseAndSchema = new(@"\[[^\]]+\]\.\[dbo\]\.");

        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
        {
            command.CommandText = DatabaseAndSchema.Replace(command.CommandText, string.Empty);
            return result;
        }

        public override Task<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(ReaderExecuting(command, eventData, result));
        }
    }
}

namespace Microsoft.Data.SqlClient
{
    public sealed class SqlException : DbException
    {
        public SqlException(string message) : base(message)
        {
        }
    }
}
