/*
 * Holds calendar events and, on each Update, tests them against the local clock, raising
 * OnEventTriggered only when the answer to whether any event matches changes. The last result
 * starts as false, so the first Update fires only when some event already matches. Clear resets
 * that result to false without firing the event.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

namespace Ixretec.SystemCore
{
    public class EventSchedule
    {
        public event Action<bool> OnEventTriggered;

        /// <summary>
        /// Stores a new CalendarEvent constructed from evt, not evt itself; the returned index is
        /// Count - 1 and moves down after any RemoveEvent at a lower index.
        /// </summary>
        public int AddEvent(CalendarEvent evt)
        {
            events.Add( new CalendarEvent(evt) );
            return events.Count-1;
        }

        public void RemoveEvent(int index)
        {
            events.RemoveAt(index);
        }

        public int GetNumEvents()
        {
            return events.Count;
        }

        public CalendarEvent GetEvent(int index)
        {
            return events[index];
        }

        public void Clear()
        {
            lastCheckState = false;
            events.Clear();
        }

        public void Update()
        {
            bool testPassed = Test(DateTime.Now);
            if(testPassed != lastCheckState)
            {
                lastCheckState = testPassed;
                OnEventTriggered?.Invoke(testPassed);
            }
        }

        public static EventSchedule readXML(XmlNode node)
        {
            var result = new EventSchedule();
        
            foreach(XmlNode child in node.ChildNodes)
            {
                result.events.Add( CalendarEvent.readXML(child) );
            }
        
            return result;
        }
        
        /// <summary>
        /// Writes only the events themselves, with no enclosing element, because readXML treats
        /// each child node of its node as one event.
        /// </summary>
        public void writeXML(XmlWriter writer)
        {
            foreach(var evt in events)
            {
                evt.writeXML(writer);
            }
        }
        
        bool Test(DateTime testTime)
        {
            foreach(var evt in events)
            {
                if(evt.Test(testTime))
                {
                    return true;
                }
            }

            return false;
        }

        bool lastCheckState = false;
        List<CalendarEvent> events = new List<CalendarEvent>();
    }
}
