/*
 * Holds one routing rule: its name and location, a qualifier, a condition with up to two string
 * operands, an action, route targets and an active flag.
 */
using System;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// A routing rule.
    /// </summary>
    [Serializable]
    public partial class RuleDS
    {
        public int RuleID { get; set; }
        public string RuleName { get; set; }
        public int LocationID { get; set; }
        public string LocationName { get; set; }
        public RuleType Qualifier { get; set; }
        public RuleCondition RuleCondition { get; set; }
        /// <summary>
        /// Both operands are strings whatever the qualifier, so any conversion to numbers or dates
        /// happens in code that reads the rule.
        /// </summary>
        public string Condition1 { get; set; }
        public string Condition2 { get; set; }
        public RuleAction Action { get; set; }
        public int RouteToID { get; set; }
        public int RouteToSecondary { get; set; }
        public bool IsActive { get; set; }
    }
}
