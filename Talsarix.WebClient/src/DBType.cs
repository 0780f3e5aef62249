/*
 * Names the database kinds as values numbered from zero in declaration order, ending in DEFAULT.
 * ParamValue carries one as its optional dBType. Inserting or reordering members shifts the
 * numbers of the members that follow.
 */
namespace Talsarix.WebClient
{
    public enum DBType
    {
        DB2,
        DB2_V9,
        DB2_400,
        INFORMIX,
        MYSQL,
        MSSQL,
        ORACLE,
        ORACLE_OCI,
        SYBASE,
        TERADATA,
        TERADATA_V12,
        EXCEL,
        ODBC,
        ACCESS,
        HSQL,
        POSTGRESQL,
        GREENPLUM,
        KINGBASE,
        DAMENG,
        H2,
        INFOBRIGHT,
        GBASE,
        HADOOP_HIVE,
        SHENTONG,
        TALSARIX_EXCEL,
        KYLIN,
        VERTICA,
        DEFAULT
    }
}
