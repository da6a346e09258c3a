/*
 * Holds fixed metadata for each listed database provider: a display name, a default port, a
 * connection string template with brace placeholders, and a category. GetMeta looks a provider up
 * and falls back to an "Unknown" entry for values missing from the table. GetGrouped reshapes the
 * same table into category groups, for example for building a grouped picker. The templates are
 * plain text; nothing here substitutes the placeholders.
 */
using System.Collections.Generic;
using System.Linq;

namespace QualaRix.DataFlow
{
    /// <summary>
    /// Static metadata for every database provider enum — defaults, connection template, category.
    /// </summary>
    public static class DatabaseProviderInfo
    {
        /// <summary>
        /// DefaultPort is null where the template has no {port}, as for SQLite's file path and
        /// BigQuery's project and dataset.
        /// </summary>
        public record ProviderMeta(string DisplayName, int? DefaultPort, string ConnectionTemplate, string Category);

        /// <summary>
        /// Holds 22 entries: 8 in "RDBMS", 9 in "Cloud SQL" and 5 in "Data Warehouse". Several
        /// cloud templates put a fixed domain suffix right after {host}, so for Azure SQL a host of
        /// "myserver" yields "myserver.database.windows.net,1433". MySQL and MariaDB share an
        /// identical template.
        /// </summary>
        public static readonly Dictionary<DatabaseProvider, ProviderMeta> Providers = new()
        {
            [DatabaseProvider.SqlServer] = new("SQL Server", 1433, "Server={host},{port};Database={database};User Id={user};Password={password};", "RDBMS"),
            [DatabaseProvider.PostgreSql] = new("PostgreSQL", 5432, "Host={host};Port={port};Database={database};Username={user};Password={password};", "RDBMS"),
            [DatabaseProvider.MySql] = new("MySQL", 3306, "Server={host};Port={port};Database={database};Uid={user};Pwd={password};", "RDBMS"),
            [DatabaseProvider.Sqlite] = new("SQLite", null, "Data Source={path};", "RDBMS"),
            [DatabaseProvider.MariaDb] = new("MariaDB", 3306, "Server={host};Port={port};Database={database};Uid={user};Pwd={password};", "RDBMS"),
            [DatabaseProvider.Oracle] = new("Oracle Database", 1521, "Data Source={host}:{port}/{service};User Id={user};Password={password};", "RDBMS"),
            [DatabaseProvider.IbmDb2] = new("IBM Db2", 50000, "Server={host}:{port};Database={database};UID={user};PWD={password};", "RDBMS"),
            [DatabaseProvider.Firebird] = new("Firebird", 3050, "Server={host};Database={path};Port={port};User={user};Password={password};", "RDBMS"),
            [DatabaseProvider.AzureSql] = new("Azure SQL Database", 1433, "Server={host}.database.windows.net,{port};Database={database};User Id={user};Password={password};Encrypt=true;", "Cloud SQL"),
            [DatabaseProvider.AzurePostgreSql] = new("Azure Database for PostgreSQL", 5432, "Host={host}.postgres.database.azure.com;Port={port};Database={database};Username={user};Password={password};SSL Mode=Require;", "Cloud SQL"),
            [DatabaseProvider.AzureMySql] = new("Azure Database for MySQL", 3306, "Server={host}.mysql.database.azure.com;Port={port};Database={database};Uid={user};Pwd={password};SslMode=Required;", "Cloud SQL"),
            [DatabaseProvider.AwsRdsMySql] = new("AWS RDS MySQL", 3306, "Server={host}.rds.amazonaws.com;Port={port};Database={database};Uid={user};Pwd={password};", "Cloud SQL"),
            [DatabaseProvider.AwsRdsPostgreSql] = new("AWS RDS PostgreSQL", 5432, "Host={host}.rds.amazonaws.com;Port={port};Database={database};Username={user};Password={password};", "Cloud SQL"),
            [DatabaseProvider.AwsAuroraMySql] = new("AWS Aurora (MySQL)", 3306, "Server={host}.rds.amazonaws.com;Port={port};Database={database};Uid={user};Pwd={password};", "Cloud SQL"),
            [DatabaseProvider.AwsAuroraPostgreSql] = new("AWS Aurora (PostgreSQL)", 5432, "Host={host}.rds.amazonaws.com;Port={port};Database={database};Username={user};Password={password};", "Cloud SQL"),
            [DatabaseProvider.GoogleCloudSqlMySql] = new("Google Cloud SQL (MySQL)", 3306, "Server={host};Port={port};Database={database};Uid={user};Pwd={password};", "Cloud SQL"),
            [DatabaseProvider.GoogleCloudSqlPostgreSql] = new("Google Cloud SQL (PostgreSQL)", 5432, "Host={host};Port={port};Database={database};Username={user};Password={password};", "Cloud SQL"),
            [DatabaseProvider.AmazonRedshift] = new("Amazon Redshift", 5439, "Server={host};Port={port};Database={database};Uid={user};Pwd={password};", "Data Warehouse"),
            [DatabaseProvider.Snowflake] = new("Snowflake", 443, "account={account};user={user};password={password};warehouse={warehouse};database={database};schema={schema};", "Data Warehouse"),
            [DatabaseProvider.GoogleBigQuery] = new("Google BigQuery", null, "ProjectId={project};DatasetId={dataset};", "Data Warehouse"),
            [DatabaseProvider.AzureSynapse] = new("Azure Synapse Analytics", 1433, "Server={host}.sql.azuresynapse.net,{port};Database={database};User Id={user};Password={password};Encrypt=true;", "Data Warehouse"),
            [DatabaseProvider.Databricks] = new("Databricks SQL", 443, "Server={host};http_path={path};User Id=token;Password={token};", "Data Warehouse"),
        };

        /// <summary>
        /// Never throws for an unlisted enum value; it returns a new "Unknown" entry with null
        /// port, empty template and category "Other". For example, DatabaseProvider.PostgreSql
        /// gives "PostgreSQL" with port 5432.
        /// </summary>
        public static ProviderMeta GetMeta(DatabaseProvider provider) =>
            Providers.TryGetValue(provider, out var m) ? m : new("Unknown", null, "", "Other");

        /// <summary>
        /// Groups follow the order in which each category first appears while enumerating the
        /// dictionary, and entries within a group keep that same order. "Other" never appears here,
        /// because it exists only in GetMeta's fallback and not in the table.
        /// </summary>
        public static IEnumerable<(string Category, IEnumerable<(DatabaseProvider Provider, ProviderMeta Meta)>)> GetGrouped() =>
            Providers.Select(kv => (kv.Key, kv.Value))
                .GroupBy(x => x.Value.Category)
                .Select(g => (g.Key, g.AsEnumerable()));
    }
}
