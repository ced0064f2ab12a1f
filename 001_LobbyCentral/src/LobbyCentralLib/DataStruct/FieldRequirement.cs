using System;

namespace GalsaRel.LobbyCentral
{
    /// <summary>
    /// A required-field rule, kept as a JSON list in a lookup item.
    /// </summary>
    [Serializable]
    public partial class FieldRequirement
    {
        public FieldRequirementType Field { get; set; }
        public FieldRequirementCondition Condition { get; set; }
        public bool HideField { get; set; }
        public bool AllowNA { get; set; }
    }
}
