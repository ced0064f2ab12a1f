/*
 * Holds a field ID and a screen type ID together as one serializable value.
 */
using System;

namespace ServiceCenter_Web
{
    [Serializable]
    public class CustomFieldView
    {
        public int FieldID { get; set; }
        public GalsaRel.LobbyCentral.ScreenTypeID ScreenID { get; set; }
    }
}
