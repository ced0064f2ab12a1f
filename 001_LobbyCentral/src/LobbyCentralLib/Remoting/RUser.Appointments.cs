using System.Collections.Generic;
using System.Data;
using System.Web.Script.Serialization;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Users' names and working hours, as appointments use them.
    /// </summary>
    public partial class RUser : RBase
    {
        /// <summary>
        /// The user's first and last name ("" when there is no such user)
        /// </summary>
        public string GetUserName(int userID)
        {
            return GetUserFullname(userID);
        }

        /// <summary>
        /// The working hours kept in tblUser.workingHours: a JSON list of WorkingScheduleModel
        /// (e.g. [{"Day":1,"StarTime":"09:00","EndTime":"17:00"}]); none when it is empty
        /// </summary>
        static List<WorkingScheduleModel> ReadWorkingHours(DataRow row)
        {
            string json = GetDataRowForType<string>(row, "workingHours");
            if (!IsJSON(json))
            {
                return new List<WorkingScheduleModel>();
            }
            return new JavaScriptSerializer().Deserialize<List<WorkingScheduleModel>>(json);
        }
    }
}
