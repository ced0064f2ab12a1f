using System;
using System.Collections.Generic;

namespace GalsaRel.LobbyCentral.Common
{
    /// <summary>
    /// A card-reader profile: how to read a swiped card.
    /// </summary>
    [Serializable]
    public partial class CardProfile
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Delimiter { get; set; }
        public string CardTemplate { get; set; }
        public List<string> FieldJoins { get; set; }
        public List<CardField> CardFields { get; set; }
    }

    /// <summary>
    /// One field read from a swiped card.
    /// </summary>
    [Serializable]
    public partial class CardField
    {
        public FieldType Type { get; set; }
        public int Index { get; set; }
        public string Data { get; set; }
        public int Position { get; set; }
        public int Length { get; set; }
        public bool MatchOn { get; set; }
        public string IgnorePaddedChar { get; set; }
    }
}
