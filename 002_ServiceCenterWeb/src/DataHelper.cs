/*
 * Static helpers that run parameterised text SQL through a new DBFactory, taking the connection
 * string from the DBConnector stored in the current web session. Every public method fetches that
 * connection string first, so each one needs HttpContext.Current with a session entry named
 * dbConnector. Each method catches any exception and rethrows a plain Exception naming the
 * declaring type, the method, the inner message and the stack trace. A failure inside
 * GetConnectionString therefore reaches the caller wrapped twice, e.g.
 * "DataHelper.GetRows:DataHelper.GetConnectionString:<message> <stack>".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using GalsaRel.DatabaseManager;


public class DataHelper
{
    
    /// <summary>
    /// Casts Session["dbConnector"] to DBConnector. With no current context, no session, a missing
    /// entry or an object of another type, the dereference or cast throws and is rewrapped below.
    /// </summary>
    public static string GetConnectionString()
    {
        try
        {
            return ((ServiceCenter_Web.DBConnector)System.Web.HttpContext.Current.Session["dbConnector"]).GetConnectionString();
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
        }
    }

    
    /// <summary>
    /// Returns whatever ExecuteQueryForSingleColumn yields for the named column; the SQL runs as
    /// CommandType.Text, with paramHash supplying its parameters.
    /// </summary>
    public static object GetSingleValue(ParamHash paramHash, string SQL, string fieldName)
    {
        try
        {
            DBFactory DBf = new DBFactory();
            string connectionString = DataHelper.GetConnectionString();
            return DBf.ExecuteQueryForSingleColumn(SQL, CommandType.Text, paramHash, fieldName, connectionString);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
        }
    }

    
    public static DataRow GetSingleRow(ParamHash paramHash, string SQL)
    {
        try
        {
            DBFactory dBFactory = new DBFactory();
            string connectionString = DataHelper.GetConnectionString();
            DataTable dataTable = dBFactory.ExecuteQuery(SQL, CommandType.Text, paramHash, connectionString);
            // Only the first row is returned, and an empty result gives null rather than an
            // exception, so callers must check for null.
            if (dataTable.Rows.Count > 0)
            {
                return dataTable.Rows[0];
            }
            return null;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
        }
    }

    
    
    /// <summary>
    /// Unlike GetSingleRow, this hands back the whole DataSet untouched, and an empty result is not
    /// turned into null.
    /// </summary>
    public static DataSet GetRows(ParamHash paramHash, string SQL)
    {
        try
        {
            DBFactory DBf = new DBFactory();
            string connectionString = DataHelper.GetConnectionString();
            return DBf.ExecuteQueryForDataset(SQL, CommandType.Text, paramHash, connectionString);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
        }
    }

    
    /// <summary>
    /// Passes any statement to ExecuteQueryForWrite, not only deletes, and returns its integer
    /// result unchanged.
    /// </summary>
    public static int DeleteSingleRow(ParamHash paramHash, string SQL)
    {
        try
        {
            DBFactory DBf = new DBFactory();
            string connectionString = DataHelper.GetConnectionString();
            return DBf.ExecuteQueryForWrite(SQL, CommandType.Text, paramHash, connectionString);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
        }
    }       
 
    /// <summary>
    /// Uses the ExecuteQueryForWrite overload with an out object: the integer result goes to recs
    /// and the object is returned. On failure the exception escapes, so the caller gets no count.
    /// </summary>
    public static object WriteSingleRow(ParamHash paramHash, string SQL, out int recs)
    {
        try
        {
            DBFactory DBf = new DBFactory();
            string connectionString = DataHelper.GetConnectionString();
            object obj;
            recs = DBf.ExecuteQueryForWrite(SQL, CommandType.Text, paramHash, connectionString, out obj);
            return obj;               
            
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
        }
    }        
    
}
