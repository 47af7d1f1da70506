/*
 * A daily time window, taken as hours and minutes on the day it is built, that repeats on a set of
 * weekdays, or on every day when that set is empty. The constructor fixes the window's start to
 * today's date and stores its length. Test, NextStartEvent and NextEndEvent each walk forward from
 * that start one day at a time, checking each day's weekday. readXML rebuilds an event from the
 * element names that writeXML emits, so hours, minutes and days survive a round trip but the start
 * date becomes the day of reading.
 */
namespace Ixretec.SystemCore
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    public class CalendarEvent
    {
        /// <summary>
        /// Today's date at the start hour and minute, with seconds zero; every search loop begins
        /// here.
        /// </summary>
        private DateTime start;
        /// <summary>
        /// Always greater than zero and at most 24 hours, because an end at or before the start is
        /// moved to the next day.
        /// </summary>
        private TimeSpan duration;
        private HashSet<DayOfWeek> recurring;

        public CalendarEvent(int startHour, int startMinute, int endHour, int endMinute, List<DayOfWeek> days)
        {
            IxretecAssert.Assert(startHour >= 0 && startHour < 24);
            IxretecAssert.Assert(startMinute >= 0 && startMinute < 60);
            IxretecAssert.Assert(endHour >= 0 && endHour < 24);
            IxretecAssert.Assert(endMinute >= 0 && endMinute < 60);
            DateTime now = DateTime.Now;
            start = new DateTime(now.Year, now.Month, now.Day, startHour, startMinute, 0);
            DateTime end = new DateTime(now.Year, now.Month, now.Day, endHour, endMinute, 0);
            // Example: start 22:00 and end 02:00 moves the end to tomorrow, giving 4 hours; equal
            // times give a full 24-hour window.
            if (end <= start)
            {
                end = end.AddDays(1);
            }
            duration = end - start;

            recurring = new HashSet<DayOfWeek>();
            foreach (DayOfWeek d in days)
            {
                recurring.Add(d);
            }
        }

        public CalendarEvent(CalendarEvent other)
        {
            start = other.start;
            duration = other.duration;
            recurring = new HashSet<DayOfWeek>();
            foreach (DayOfWeek d in other.recurring)
            {
                recurring.Add(d);
            }
        }

        /// <summary>
        /// A window counts only if it began strictly before testTime and ends after it; a testTime
        /// before start returns false. The loop runs once per day between start and testTime.
        /// </summary>
        public bool Test(DateTime testTime)
        {
            for (DateTime day = start; day < testTime; day = day.AddDays(1))
            {
                if (recurring.Count == 0 || recurring.Contains(day.DayOfWeek))
                {
                    if (day.Add(duration) > testTime)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first window start on a matching day strictly after testTime, searching at
        /// most a week past testTime; if none is found it asserts and returns the default DateTime.
        /// </summary>
        public DateTime NextStartEvent(DateTime testTime)
        {
            for (DateTime day = start; day < testTime.AddDays(7); day = day.AddDays(1))
            {
                if (recurring.Count == 0 || recurring.Contains(day.DayOfWeek))
                {
                    if (day > testTime)
                    {
                        return day;
                    }
                }
            }
            IxretecAssert.Assert(false);
            return default(DateTime);
        }

        public DateTime NextEndEvent(DateTime testTime)
        {
            // Walks window ends but matches the weekday of each window's start, so a Friday
            // overnight window ending on Saturday counts as Friday.
            for (DateTime dayEnd = start.Add(duration); dayEnd < testTime.AddDays(7).Add(duration); dayEnd = dayEnd.AddDays(1))
            {
                if (recurring.Count == 0 || recurring.Contains(dayEnd.Subtract(duration).DayOfWeek))
                {
                    if (dayEnd > testTime)
                    {
                        return dayEnd;
                    }
                }
            }
            IxretecAssert.Assert(false);
            return default(DateTime);
        }

        /// <summary>
        /// Missing elements leave zero, unknown elements are skipped, day names match
        /// case-insensitively, and int.Parse throws on non-numeric text.
        /// </summary>
        public static CalendarEvent readXML(XmlNode node)
        {
            IxretecAssert.Assert(node.Name == "CalendarEvent");
            int startHour = 0;
            int startMinute = 0;
            int endHour = 0;
            int endMinute = 0;
            List<DayOfWeek> days = new List<DayOfWeek>();

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "StartHour":
                        startHour = int.Parse(child.InnerText);
                        break;
                    case "StartMinute":
                        startMinute = int.Parse(child.InnerText);
                        break;
                    case "EndHour":
                        endHour = int.Parse(child.InnerText);
                        break;
                    case "EndMinute":
                        endMinute = int.Parse(child.InnerText);
                        break;
                    case "Day":
                        days.Add((DayOfWeek)Enum.Parse(typeof(DayOfWeek), child.InnerText, true));
                        break;
                    default:
                        break;
                }
            }

            return new CalendarEvent(startHour, startMinute, endHour, endMinute, days);
        }

        public void writeXML(XmlWriter writer)
        {
            // A 24-hour window writes equal start and end times, which the constructor turns back
            // into 24 hours.
            DateTime end = start + duration;
            writer.WriteStartElement("CalendarEvent");
            writer.WriteElementString("StartHour", start.Hour.ToString());
            writer.WriteElementString("StartMinute", start.Minute.ToString());
            writer.WriteElementString("EndHour", end.Hour.ToString());
            writer.WriteElementString("EndMinute", end.Minute.ToString());
            foreach (DayOfWeek d in recurring)
            {
                writer.WriteElementString("Day", d.ToString());
            }
            writer.WriteEndElement();   // CalendarEvent
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Days follow HashSet enumeration order, not calendar order.
            builder.Append("From ").Append(start.ToShortTimeString()).Append(" to ").Append(start.Add(duration).ToShortTimeString());
            foreach (var day in recurring)
            {
                builder.Append(", ");
                builder.Append(day);
            }
            return builder.ToString();
        }
    }
}
