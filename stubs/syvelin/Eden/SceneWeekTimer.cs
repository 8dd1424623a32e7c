// Stand-in for the maker's scene-graph client library (syvelin.Eden, not rebuilt here): named weeks
// of timer events. A day mask holds 0x01..0x40 for Monday..Sunday and 0x80 for "enabled".
using System.Collections.Generic;
using System.Linq;
using syvelin.Eden.SceneGraph;

namespace syvelin.Eden
{
    /// <summary>Event modes are numbered by the controller.</summary>
    public enum EOnOffMode : byte
    {
    }

    /// <summary>The week timers of one node.</summary>
    public class SceneWeekTimerCollection : List<SceneWeekTimer>
    {
        public SceneWeekTimerCollection()
        {
        }

        /// <summary>A working copy: edits reach the node only through SetTimer.</summary>
        public SceneWeekTimerCollection(SceneWeekTimerCollection source)
        {
            foreach (SceneWeekTimer week in source)
                Add(new SceneWeekTimer(week));
        }

        public SceneWeekTimer GetTimerWeekByIndex(int index)
        {
            return index >= 0 && index < Count ? this[index] : null;
        }

        public List<string> GetAllTimersWeekNames()
        {
            return this.Select(week => week.name).ToList();
        }

        /// <summary>Replaces the week of the same name, or adds it.</summary>
        internal void Put(SceneWeekTimer week)
        {
            int index = FindIndex(w => w.name == week.name);
            if (index < 0)
                Add(week);
            else
                this[index] = week;
        }
    }

    public class SceneWeekTimer
    {
        public class Event
        {
            public byte hour, minutes, seconds, daysMask;
            public EOnOffMode mode;
            public string value;
        }

        public Base node;
        public string name;
        public List<Event> events = new List<Event>();

        public SceneWeekTimer(Base node, string name)
        {
            this.node = node;
            this.name = name;
        }

        public SceneWeekTimer(SceneWeekTimer source) : this(source.node, source.name)
        {
            foreach (Event e in source.events)
                AddEvent(e.hour, e.minutes, e.seconds, e.daysMask, (byte)e.mode, e.value);
        }

        /// <summary>The events on any of the given days.</summary>
        public List<Event> GetEventsByDaysMask(byte daysMask)
        {
            return events.Where(e => (e.daysMask & daysMask & 0x7F) != 0).ToList();
        }

        public Event AddEvent(byte hour, byte minutes, byte seconds, byte daysMask, byte mode, string value)
        {
            Event e = new Event { hour = hour, minutes = minutes, seconds = seconds, daysMask = daysMask, mode = (EOnOffMode)mode, value = value };
            events.Add(e);
            return e;
        }

        public void RemoveEvent(Event e)
        {
            events.Remove(e);
        }
    }
}
