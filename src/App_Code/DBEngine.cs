using System;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// Runs the application's simple queries on the database of the connection string.
/// </summary>
public class DBEngine
{
    private string connectionString;

    public DBEngine(string connectionString)
    {
        this.connectionString = connectionString;
    }

    /// <summary>
    /// Returns the rows of "select fields from table", filtered by where unless it is null.
    /// </summary>
    public DataTable GetDataTable(string table, string fields, string where)
    {
        string sql = "select " + fields + " from " + table + (where == null ? "" : " where " + where);
        DataTable dt = new DataTable();
        using (SqlDataAdapter adap = new SqlDataAdapter(sql, connectionString))
        {
            adap.Fill(dt);
        }
        return dt;
    }
}
