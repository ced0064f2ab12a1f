/*
 * Static query helpers that each create their own DBFactory, open a connection, run one
 * text-command SQL statement with the given parameters, and close the connection in a finally
 * block before returning. Any failure, including a connection that will not open, is rethrown as a
 * plain Exception whose message starts with the class and method name. Readers return a single
 * field, the first row or a DataTable, or a whole DataSet. Writers return an affected-row count
 * and, for WriteSingleRow, an inserted ID. The class keeps no fields, so the helpers can be called
 * in any order.
 */
using System;
using System.Data;
using GalsaRel.DatabaseManager;

namespace ServiceCenter_Web.Data
{
	public class BaseData
	{
		#region Queries
		/// <summary>
		/// Returns the named column from the first row only, or null when the query yields no rows;
		/// later rows are ignored.
		/// </summary>
		protected static object GetSingleValue(ParamHash paramHash, string SQL, string fieldName)
		{
			IDataReader idr = null;
			DBFactory dbf = new DBFactory();
			object returnValue = null;
			try
			{
				// A true result from OpenConnection means the connection opened; false leads to
				// the throw below.
				bool anyError = dbf.OpenConnection();
				if(anyError)
				{
					idr = dbf.ExecuteSingleQuery(SQL, CommandType.Text, paramHash);
					if(idr.Read())
					{
						returnValue = idr[fieldName];
					}					
				}
				else
				{
					// This throw is caught by the catch below, so its message ends up prefixed
					// twice, e.g. "BaseData.GetSingleValue:  BaseData.GetSingleValue:  Could not
					// open database connection".
					throw(new Exception("BaseData.GetSingleValue:  Could not open database connection"));
				}
			}
			catch(Exception ex)
			{
				// Only the message text is carried into the new exception.
				throw(new Exception("BaseData.GetSingleValue:  " + ex.Message));
			}
			finally
			{
				// The reader is closed before the connection, and idr is still null if the query
				// never ran.
				if(idr != null) idr.Close();
				if(dbf != null) dbf.CloseConnection();
			}
			return returnValue;
		}

		protected static object GetSingleRow(ParamHash paramHash, string SQL)
		{
			return GetSingleRow(paramHash,SQL,false);
		}

		/// <summary>
		/// Uses a disconnected DataTable so the connection can be closed before rows are examined.
		/// With returnInDataTable true, the whole table with all its rows is returned; otherwise
		/// only the first DataRow is returned. An empty result gives null in both modes, so callers
		/// must cast the object and check for null.
		/// </summary>
		protected static object GetSingleRow(ParamHash paramHash, string SQL, bool returnInDataTable)
		{
			DataTable dt = null;
			DBFactory dbf = new DBFactory();
			try
			{
				bool anyError = dbf.OpenConnection();
				if(anyError)
				{
					dt = dbf.ExecuteDisconnectedSingleQuery(SQL, CommandType.Text, paramHash);
				}
				else
				{
					throw(new Exception("BaseData.GetSingleRow:  Could not open database connection"));
				}
			}
			catch(Exception ex)
			{
				throw(new Exception("BaseData.GetSingleRow:  " + ex.Message));
			}
			finally
			{
				if(dbf.Connection != null)
				{
					dbf.CloseConnection();
				}
			}

			// Runs after the connection is closed and reads only the in-memory table.
			if(dt.Rows.Count > 0)
			{
                if (returnInDataTable)
                {
                    return dt;
                }
                else
                {
                    return dt.Rows[0];
                }
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The empty DataSet created first is replaced by whatever ExecuteFillQuery returns.
		/// </summary>
		protected static DataSet GetRows (ParamHash paramHash, string SQL)
		{
			DBFactory dbf = new DBFactory();
			DataSet dt = new DataSet();
			try
			{
				bool anyError = dbf.OpenConnection();
				if(anyError)
				{
					dt = dbf.ExecuteFillQuery(SQL,CommandType.Text, paramHash);
				}
				else
				{
					throw(new Exception("BaseData.GetRows:  Could not open database connection"));
				}
			}
			catch(Exception ex)
			{
				throw(new Exception("BaseData.GetRows:  " + ex.Message));
			}
			finally
			{
				if(dbf.Connection != null)
				{
					dbf.CloseConnection();
				}
			}
			return dt;
		}

        /// <summary>
        /// Runs any non-query SQL it is given and returns the affected-row count, e.g. 3 when a
        /// DELETE matches three rows or 0 when nothing matched.
        /// </summary>
        protected static int DeleteSingleRow(ParamHash paramHash, string SQL)
        {
            int recsAffected = 0;
            DBFactory dbf = new DBFactory();

            try
            {
                bool anyError = dbf.OpenConnection();
                if (anyError)
                {
                    recsAffected = dbf.ExecuteNonQuery(SQL, CommandType.Text, paramHash);
                }
                else
                {
                    throw (new Exception("BaseData.DeleteSingleRow:  Could not open database connection"));
                }
            }
            catch (Exception ex)
            {
                throw (new Exception("BaseData.DeleteSingleRow:  " + ex.Message));
            }
            finally
            {
                dbf.CloseConnection();
            }
            return recsAffected;
        }

		/// <summary>
		/// Both recsAffected and the returned ID come from the one ExecuteNonQuery call, which
		/// fills insertedID through its own out argument.
		/// </summary>
		protected static object WriteSingleRow(ParamHash paramHash, string SQL, out int recsAffected)
		{
			object insertedID = null;
			DBFactory dbf = new DBFactory();
			try
			{
				bool anyError = dbf.OpenConnection();
				if(anyError)
				{
					recsAffected = dbf.ExecuteNonQuery(out insertedID, SQL,CommandType.Text, paramHash);
				}
				else
				{
					throw(new Exception("BaseData.WriteSingleRow:  Could not open database connection"));
				}
			}
			catch(Exception ex)
			{
				throw(new Exception("BaseData.WriteSingleRow:  " + ex.Message));
			}
			finally
			{
				dbf.CloseConnection();
			}
			return insertedID;
		}
		/// <summary>
		/// Uses the same open, execute and close sequence as DeleteSingleRow, but the affected-row
		/// count is discarded.
		/// </summary>
		protected static void ExecuteQueryNoReturn(ParamHash paramHash, string SQL)
		{
			DBFactory dbf = new DBFactory();
			try
			{
				bool anyError = dbf.OpenConnection();
				if(anyError)
				{
					dbf.ExecuteNonQuery(SQL, CommandType.Text, paramHash);					
				}
				else
				{
					throw(new Exception("BaseData.ExecuteQueryNoReturn:  Could not open database connection"));
				}
			}
			catch(Exception ex)
			{
				throw(new Exception("BaseData.ExecuteQueryNoReturn:  " + ex.Message));
			}
			finally
			{
				dbf.CloseConnection();
			}			
		}
		#endregion


	}
}
