using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web.Script.Serialization;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Routing rules: each is a lookup item of table RoutingRuleTable (tblLUT) holding the RuleDS as JSON in extDesc,
    /// its name in itemName and its state in itemStatus; RuleID is the item's lutID (the RoutingRules page deletes a
    /// rule with LookupTable.DeleteLUTItem).
    /// </summary>
    public partial class FSRoutingRule : RBase
    {
        public const int RoutingRuleTable = 31;

        /// <summary>
        /// Every rule (activeOnly: the active ones), by name.
        /// </summary>
        public List<RuleDS> GetRules(bool activeOnly)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutTableID", (long)RoutingRuleTable, DbType.Int64);
                p.Add("@activeOnly", activeOnly, DbType.Boolean);
                DataTable dt = GetTable(p, "SELECT * FROM tblLUT WHERE lutTableID = @lutTableID AND (NOT @activeOnly OR itemStatus = 1) ORDER BY itemName");

                List<RuleDS> rules = new List<RuleDS>();
                foreach (DataRow row in dt.Rows)
                {
                    rules.Add(ToRule(row));
                }
                return rules;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// A rule; null when there is none.
        /// </summary>
        public RuleDS GetRule(int ruleID)
        {
            try
            {
                ParamHash p = new ParamHash();
                p.Add("@lutID", ruleID, DbType.Int32);
                p.Add("@lutTableID", (long)RoutingRuleTable, DbType.Int64);
                DataRow row = GetSingleRow(p, "SELECT * FROM tblLUT WHERE lutID = @lutID AND lutTableID = @lutTableID");
                return row == null ? null : ToRule(row);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        /// <summary>
        /// Inserts the rule (RuleID 0) or updates it; returns its id.
        /// </summary>
        public int WriteRule(RuleDS rule)
        {
            try
            {
                LookupTableModel item = new LookupTableModel();
                item.LutItemID = rule.RuleID;
                item.LutTableID = RoutingRuleTable;
                item.ItemName = rule.RuleName ?? "";
                item.ItemValue = rule.LocationID.ToString();
                item.ItemStatus = rule.IsActive ? 1 : 0;
                item.ExtDesc = new JavaScriptSerializer().Serialize(rule);

                LookupTable lut = new LookupTable();
                lut.PrimaryConnect = PrimaryConnect;
                lut.WriteLUTItem(item, 0);
                rule.RuleID = item.LutItemID;
                return rule.RuleID;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message));
            }
        }

        static RuleDS ToRule(DataRow row)
        {
            RuleDS rule = new JavaScriptSerializer().Deserialize<RuleDS>(GetDataRowForType<string>(row, "extDesc"));
            rule.RuleID = GetDataRowForType<int>(row, "lutID");
            rule.IsActive = GetDataRowForType<long>(row, "itemStatus") == 1;
            return rule;
        }
    }
}
