// Stand-in for Ical.Net (the iCalendar library; the only version served, 5.2.4, needs a package that is not served).
// Holds the members Appointments calls: Calendar.Events, CalendarEvent {Start, End, Summary, Location}, CalDateTime and
// CalendarSerializer.SerializeToString, which writes real iCalendar (RFC 5545) text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;

namespace Ical.Net
{
    /// <summary>
    /// Holds only an event list in this stub, unlike Ical.Net's Calendar, which also keeps to-dos,
    /// journals, free/busy and time-zone components, so SerializeToString here can only ever write
    /// VEVENT blocks.
    /// </summary>
    public class Calendar
    {
        public Calendar()
        {
            Events = new List<CalendarEvent>();
        }

        public IList<CalendarEvent> Events { get; private set; }
    }
}

namespace Ical.Net.DataTypes
{
    public class CalDateTime
    {
        public CalDateTime(DateTime value)
        {
            Value = value;
        }

        public DateTime Value { get; private set; }

        public bool IsUtc
        {
            get { return Value.Kind == DateTimeKind.Utc; }
        }

        public override string ToString()
        {
            return Value.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture) + (IsUtc ? "Z" : "");
        }
    }
}

namespace Ical.Net.CalendarComponents
{
    public class CalendarEvent
    {
        public CalendarEvent()
        {
            Uid = Guid.NewGuid().ToString();
            DtStamp = new CalDateTime(DateTime.UtcNow);
        }

        public string Uid { get; set; }
        public CalDateTime DtStamp { get; set; }
        public CalDateTime Start { get; set; }
        public CalDateTime End { get; set; }
        public string Summary { get; set; }
        public string Location { get; set; }
    }
}

namespace Ical.Net.Serialization
{
    public class CalendarSerializer
    {
        public string SerializeToString(Calendar calendar)
        {
            StringBuilder sb = new StringBuilder();
            Line(sb, "BEGIN:VCALENDAR");
            Line(sb, "VERSION:2.0");
            Line(sb, "PRODID:-//github.com/rianjs/ical.net//NONSGML ical.net 4.0//EN");
            foreach (CalendarEvent ev in calendar.Events)
            {
                Line(sb, "BEGIN:VEVENT");
                if (ev.End != null)
                {
                    Line(sb, "DTEND:" + ev.End);
                }
                Line(sb, "DTSTAMP:" + ev.DtStamp);
                if (ev.Start != null)
                {
                    Line(sb, "DTSTART:" + ev.Start);
                }
                if (!string.IsNullOrEmpty(ev.Location))
                {
                    Line(sb, "LOCATION:" + Escape(ev.Location));
                }
                Line(sb, "SEQUENCE:0");
                if (!string.IsNullOrEmpty(ev.Summary))
                {
                    Line(sb, "SUMMARY:" + Escape(ev.Summary));
                }
                Line(sb, "UID:" + ev.Uid);
                Line(sb, "END:VEVENT");
            }
            Line(sb, "END:VCALENDAR");
            return sb.ToString();
        }

        static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        /// <summary>
        /// One content line, folded at 75 characters (continuation lines begin with a space, which counts), ended by CRLF
        /// </summary>
        static void Line(StringBuilder sb, string line)
        {
            int max = 75;
            while (line.Length > max)
            {
                sb.Append(line, 0, max).Append("\r\n ");
                line = line.Substring(max);
                max = 74;
            }
            sb.Append(line).Append("\r\n");
        }
    }
}
