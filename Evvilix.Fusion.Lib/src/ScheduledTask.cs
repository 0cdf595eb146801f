/*
 * Describes one scheduled run of a named task on an adapter: a repeat code (s, m, h, d or w), an
 * interval, start and end times, a timeout, flags and the outcome of the last run, all serialized
 * by XmlSerializer as attributes. Start and End carry the DateTime fields as UTC XML text, while
 * StartTime and EndTime expose the same fields directly and are skipped by the serializer. The
 * constructor and setters keep Repeating to the five codes and Interval at no less than 1, and
 * Validate rolls an interval that is too large into the next code.
 */
namespace Evvilix.Fusion.Lib
{
    using System;
    using System.Runtime.InteropServices;
    using System.Xml;
    using System.Xml.Serialization;
    using Evvilix.Sys.Lib;
    using Evvilix.Sys.Lib.Convert;
    using Evvilix.Sys.Lib.Xml;

    [Guid("D307E51A-C649-4f47-BB9E-9ABF6E487652")]
    [Serializable]
    public class ScheduledTask
    {
        private string m_strId;
        private string m_strName;
        private string m_strTaskName;
        private string m_strAdapterName;
        private string m_strRepeating;
        private int m_nInterval;
        private bool m_fIgnoreWeekends;
        private DateTime m_dtStartTime;
        private DateTime m_dtEndTime;
        private int m_nTimeout;
        private bool m_fEnabled;
        private DateTime m_dtLastRun;
        private string m_lastRunStatus;
        private Property[] m_props;

        /// <summary>
        /// Leaves Repeating null, Interval 0 and Enabled false, so values come only from
        /// deserialization or later assignment.
        /// </summary>
        public ScheduledTask()
        {
        }

        public ScheduledTask(string taskname, string adapterName, string repeating, int interval, DateTime startTime)
        {
            // Name and TaskName both start as the given task name.
            this.m_strName = taskname;
            this.m_strTaskName = taskname;
            this.m_strAdapterName = adapterName;
            // The code is lowercased before the check, so "H" is accepted as "h". Any other value
            // becomes "h". For example, a repeating value of "Q" with an interval of 0 gives "h"
            // with an interval of 1.
            repeating = repeating.ToLower();
            if (repeating == "s" || repeating == "m" || repeating == "h" || repeating == "d" || repeating == "w")
            {
                this.m_strRepeating = repeating;
            }
            else
            {
                this.m_strRepeating = "h";
            }

            this.m_nInterval = interval <= 0 ? 1 : interval;
            this.m_dtStartTime = startTime;
            this.m_fEnabled = true;
        }

        [XmlAttribute]
        public string Id
        {
            get
            {
                // Generates a GUID on the first read when the field is null or empty and stores
                // it. Later reads, including serialization, then return the same value.
                if (string.IsNullOrEmpty(this.m_strId))
                {
                    this.m_strId = Guid.NewGuid().ToString();
                }

                return this.m_strId;
            }

            set { this.m_strId = value; }
        }

        [XmlAttribute]
        public string Name
        {
            get { return this.m_strName; }
            set { this.m_strName = value; }
        }

        [XmlAttribute]
        public string TaskName
        {
            get { return this.m_strTaskName; }
            set { this.m_strTaskName = value; }
        }

        [XmlAttribute]
        public string AdapterName
        {
            get { return this.m_strAdapterName; }
            set { this.m_strAdapterName = value; }
        }

        [XmlAttribute]
        public DateTime LastRun
        {
            get { return this.m_dtLastRun; }
            set { this.m_dtLastRun = value; }
        }

        [XmlAttribute]
        public string LastRunStatus
        {
            get { return this.m_lastRunStatus; }
            set { this.m_lastRunStatus = value; }
        }

        [XmlAttribute]
        public string Repeating
        {
            get { return this.m_strRepeating; }
            set
            {
                // Unlike the constructor, this setter does not lowercase. An unknown or upper-case
                // code is ignored and the previous value is kept, which may be null.
                if (this.m_strRepeating != value)
                {
                    if (value == "s" || value == "m" || value == "h" || value == "d" || value == "w")
                    {
                        this.m_strRepeating = value;
                    }
                }
            }
        }

        [XmlAttribute]
        public int Interval
        {
            get { return this.m_nInterval; }
            set
            {
                if (value != this.m_nInterval)
                {
                    // Zero or a negative value is stored as 1.
                    this.m_nInterval = value <= 0 ? 1 : value;
                }
            }
        }

        [XmlAttribute]
        public bool IgnoreWeekends
        {
            get { return this.m_fIgnoreWeekends; }
            set { this.m_fIgnoreWeekends = value; }
        }

        [XmlAttribute]
        public string Start
        {
            // XmlDateTimeSerializationMode.Utc converts the stored time to UTC text.
            get { return XmlConvert.ToString(this.m_dtStartTime, XmlDateTimeSerializationMode.Utc); }

            set
            {
                try
                {
                    // Text that cannot be parsed, null included, leaves MinValue instead of
                    // raising an exception.
                    this.m_dtStartTime = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
                }
                catch
                {
                    this.m_dtStartTime = DateTime.MinValue;
                }
            }
        }

        [XmlAttribute]
        public string End
        {
            get { return XmlConvert.ToString(this.m_dtEndTime, XmlDateTimeSerializationMode.Utc); }

            set
            {
                try
                {
                    // As with Start, text that cannot be parsed resets the end time to MinValue.
                    this.m_dtEndTime = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
                }
                catch
                {
                    this.m_dtEndTime = DateTime.MinValue;
                }
            }
        }

        [XmlIgnore]
        public DateTime StartTime
        {
            get { return this.m_dtStartTime; }
            set { this.m_dtStartTime = value; }
        }

        [XmlIgnore]
        public DateTime EndTime
        {
            get { return this.m_dtEndTime; }
            set { this.m_dtEndTime = value; }
        }

        [XmlAttribute]
        public int Timeout
        {
            get { return this.m_nTimeout; }
            set { this.m_nTimeout = value; }
        }

        [XmlAttribute]
        public bool Enabled
        {
            get { return this.m_fEnabled; }
            set { this.m_fEnabled = value; }
        }

        [XmlArrayItem(ElementName="Prop")]
        public Property[] Props
        {
            get { return this.m_props; }
            set { this.m_props = value; }
        }

        public void Validate()
        {
            // Moves up one code at most and resets the interval to 1 without converting the
            // amount. For example, "s" with 90 becomes "m" with 1, and "m" with 120 becomes "h"
            // with 1 rather than "h" with 2. Likewise "h" above 23 becomes "d", "d" above 6
            // becomes "w", and "w" above 50 is capped at 50. A null or unknown code changes
            // nothing.
            if ("s" == this.m_strRepeating)
            {
                if (this.m_nInterval > 59)
                {
                    this.m_strRepeating = "m";
                    this.m_nInterval = 1;
                    return;
                }
            }
            else if ("m" == this.m_strRepeating)
            {
                if (this.m_nInterval > 59)
                {
                    this.m_strRepeating = "h";
                    this.m_nInterval = 1;
                    return;
                }
            }
            else if ("h" == this.m_strRepeating)
            {
                if (this.m_nInterval > 23)
                {
                    this.m_strRepeating = "d";
                    this.m_nInterval = 1;
                    return;
                }
            }
            else if ("d" == this.m_strRepeating)
            {
                if (this.m_nInterval > 6)
                {
                    this.m_strRepeating = "w";
                    this.m_nInterval = 1;
                    return;
                }
            }
            else if ("w" == this.m_strRepeating)
            {
                if (this.m_nInterval > 50)
                {
                    this.m_nInterval = 50;
                }
            }
        }
    }
}
