/*
 * Holds the settings of one kiosk as plain properties: a token and profile name, a location, the
 * queue IDs it offers, display and input options, on-screen keyboard button sizes, and a card
 * profile ID.
 */
using System;
using System.Collections.Generic;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// The settings of one kiosk, kept as JSON in a lookup item.
    /// </summary>
    [Serializable]
    public partial class KioskProfile
    {
        public string Token { get; set; }
        public string ProfileName { get; set; }
        public int LocationID { get; set; }
        /// <summary>
        /// Null until assigned; an empty list and a null list are different states to callers.
        /// </summary>
        public List<int> Queues { get; set; }
        public int LastNameCharLimit { get; set; }
        public bool HideServices { get; set; }
        public bool OnScreenKeyboard { get; set; }
        public bool CardSwipe { get; set; }
        public bool EmailNotification { get; set; }
        public bool PhoneNumCheckIn { get; set; }
        public bool UseContentPages { get; set; }
        /// <summary>
        /// Width and height are doubles, so fractional sizes are kept.
        /// </summary>
        public double KeyboardButtonWidth { get; set; }
        public double KeyboardButtonHeight { get; set; }
        public int CardProfileId { get; set; }
        public string BackgroundOption { get; set; }
    }
}
