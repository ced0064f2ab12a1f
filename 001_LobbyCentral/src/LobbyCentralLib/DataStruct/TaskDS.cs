using System;
using System.Collections.Generic;
using GalsaRel.LobbyCentral;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// A scheduled task, kept as JSON in a lookup item.
    /// </summary>
    [Serializable]
    public partial class TaskDS
    {
        public LobbyCentralTask Task { get; set; }
        public int Period { get; set; }
        public LobbyCentralTaskPeriod PeriodType { get; set; }
        public bool IsActive { get; set; }
        public List<string> Email { get; set; }
    }
}
