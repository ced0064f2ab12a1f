/*
 * Reads, writes and deletes the tblReservation row for one appointment request, keyed by
 * requestID, and maps its columns to and from ReservationDS. Writing is an upsert. It first runs
 * an update by requestID, and it inserts only when no row for that request exists. Each method
 * catches any failure and throws a new Exception. Its message is the declaring type's full name,
 * the method name and the original message, and the original exception's type and stack trace are
 * not carried over.
 */
using System;
using System.Data;
using System.Reflection;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Appointment slot reservations (tblReservation), one per appointment request.
    /// </summary>
    public partial class RReservation : RBase
    {
        /// <summary>
        /// The request's reservation, or null when it has none
        /// </summary>
        public ReservationDS GetReservationByRequestID(int requestID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@requestID", requestID, DbType.Int32);
                // A null row from GetSingleRow means the request has no reservation, and the
                // method returns null rather than an empty ReservationDS.
                DataRow row = GetSingleRow(ph, "SELECT * FROM tblReservation WHERE requestID = @requestID");
                if (row == null)
                {
                    return null;
                }
                ReservationDS ds = new ReservationDS();
                ds.RequestID = GetDataRowForType<int>(row, "requestID");
                ds.LocationID = GetDataRowForType<int>(row, "locationID");
                ds.CustID = GetDataRowForType<int>(row, "custID");
                ds.QueueID = GetDataRowForType<int>(row, "queueID");
                // Status is stored as its int value, as WriteReservation casts it, and is read
                // back as RequestStatusType.
                ds.Status = GetDataRowForType<RequestStatusType>(row, "status");
                // SlotDate and SlotTime are separate DateTime columns, and each is written and
                // read as a whole DateTime.
                ds.SlotDate = GetDataRowForType<DateTime>(row, "slotDate");
                ds.SlotTime = GetDataRowForType<DateTime>(row, "slotTime");
                return ds;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Writes the request's reservation (the one row of its request)
        /// </summary>
        public void WriteReservation(ReservationDS reservation)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@requestID", reservation.RequestID, DbType.Int32);
                ph.Add("@locationID", reservation.LocationID, DbType.Int32);
                ph.Add("@custID", reservation.CustID, DbType.Int32);
                ph.Add("@queueID", reservation.QueueID, DbType.Int32);
                ph.Add("@status", (int)reservation.Status, DbType.Int32);
                ph.Add("@slotDate", reservation.SlotDate, DbType.DateTime);
                ph.Add("@slotTime", reservation.SlotTime, DbType.DateTime);
                // The && short-circuits, so the SELECT runs only when the update reports zero
                // rows, and the insert runs only when that SELECT also finds no row. This way a
                // request whose existing row already holds these values still gets no second row.
                if (DeleteSingleRow(ph, "UPDATE tblReservation SET locationID = @locationID, custID = @custID, queueID = @queueID, status = @status, " +
                    "slotDate = @slotDate, slotTime = @slotTime WHERE requestID = @requestID") == 0 &&
                    GetSingleRow(ph, "SELECT reservationID FROM tblReservation WHERE requestID = @requestID") == null)
                {
                    // The INSERT names no reservationID, so the database supplies it. That is the
                    // column the SELECT above probes for.
                    WriteSingleRow(ph, "INSERT INTO tblReservation (requestID, locationID, custID, queueID, status, slotDate, slotTime) " +
                        "VALUES (@requestID, @locationID, @custID, @queueID, @status, @slotDate, @slotTime)");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public void DeleteReservationByRequestID(int requestID)
        {
            try
            {
                ParamHash ph = new ParamHash();
                ph.Add("@requestID", requestID, DbType.Int32);
                // Removes every row with this requestID. A request with no reservation is not an
                // error, and nothing is returned.
                DeleteSingleRow(ph, "DELETE FROM tblReservation WHERE requestID = @requestID");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
