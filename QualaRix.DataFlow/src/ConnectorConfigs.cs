/*
 * Enumerations that select options in connector configurations: email authentication, database
 * provider, database operation and write modes, API authentication schemes and data export
 * formats. The synthetic generator below uses PostgreSql, Query, TableWrite and Csv from these.
 */
namespace QualaRix.DataFlow;

public enum EmailAuthMethod { Password, OAuth2ClientCredentials }

public enum DatabaseProvider
{
    SqlServer,
    PostgreSql,
    MySql,
    Sqlite,
    MariaDb,
    Oracle,
    IbmDb2,
    Firebird,
    AzureSql,
    AzurePostgreSql,
    AzureMySql,
    AwsRdsMySql,
    AwsRdsPostgreSql,
    AwsAuroraMySql,
    AwsAuroraPostgreSql,
    GoogleCloudSqlMySql,
    GoogleCloudSqlPostgreSql,
    AmazonRedshift,
    Snowflake,
    GoogleBigQuery,
    AzureSynapse,
    Databricks
}

/// <summary>
/// A source database config in the generator uses Query, and a target database config uses
/// TableWrite.
/// </summary>
public enum DatabaseOperationMode
{
    Query,
    TableRead,
    TableWrite,
    StoredProcedure,
    ExecuteCommand
}

public enum DatabaseWriteMode
{
    Insert,
    Update,
    Upsert,
    TruncateAndInsert
}

public enum ApiAuthType
{
    None,
    ApiKey,
    BearerToken,
    BearerTokenEndpoint,
    BasicAuth,
    OAuth2ClientCredentials,
    OAuth2RefreshToken
}

public enum DataExportFormat
{
    Json,
    Csv,
    Xml
}
