using System;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using System.Xml.Serialization;
using System.IO;

using log4net;

using AldeVex.Util;


namespace Util
{
    #region WeeklyTimeBlock
    /// <summary>
    /// A simple class that can encapsulate a time block weekly schedule as for 
    /// example: start/end days: "6 to 6" and start-end times "10:00 to 18:00".  
    /// Weekly blocks can be combined to define very specific and complex 
    /// schedules with Exlcusion weekly blocks as for example: start/end days 
    /// "Sunday to Monday" with "6:00 to 10:00".
    /// 
    /// Not well set up for graphical RAD designer!!!  So, use strings primarily 
    /// and only set as Date related attributes as needed.  Be very careful, as 
    /// it is very easy to break XML serialization or to have persistent 
    /// configurations that will be difficult to upgrade(de-serialize).
    /// 
    /// </summary>
    public class WeeklyTimeBlock : ISchedule
    {
        #region Static Fields

        /// <summary>
        /// One full day in time
        /// </summary>
        public static readonly TimeSpan MaxTime = TimeSpan.FromDays(1);

        /// <summary>
        /// The minimum time which is 0 minutes
        /// </summary>
        public static readonly TimeSpan MinTime = TimeSpan.FromMinutes(0);

        /// <summary>
        /// One full day in minutes
        /// </summary>
        public static readonly double MaxMinuteOfDay = MaxTime.TotalMinutes;
 
        #endregion

        #region Fields and Properties

        /// <summary>
        /// Field for StartDayOfWeek property - a value does not use the month of year 
        /// because that is already done in the TimeSpan structure
        /// </summary>
        private DayOfWeek startDay;

        /// <summary>
        /// StartDayOfWeek propery that maps to DayOfWeek enumeration starting 
        /// at Sunday = 0 and ending at Saturday = 6.  This allows .NET form 
        /// designer to use the property regardless of having a "Type Converter", 
        /// just as with an Enum as the property type.
        /// </summary>
        public int StartDayOfWeek
        {
            get { return ((int)startDay); }
            set 
            {
                if (!Enum.IsDefined(typeof(DayOfWeek), value))
                {
                    throw new ArgumentOutOfRangeException("StartDayOfWeek", value, "Value not valid for DayOfWeek enumeration");
                }

                startDay = (DayOfWeek)value;
            }
        }

        /// <summary>
        /// Field for EndDayOfWeek property - a value does not use the month of year 
        /// because that is already done in the TimeSpan structure
        /// </summary>
        private DayOfWeek endDay;

        /// <summary>
        /// EndDayOfWeek propery that maps to DayOfWeek enumeration starting 
        /// at Sunday = 0 and ending at Saturday = 6.  This allows .NET form 
        /// designer to use the property regardless of having a "Type Converter", 
        /// just as with an Enum as the property type.
        /// </summary>
        public int EndDayOfWeek
        {
            get { return ((int)endDay); }
            set 
            {
                if (!Enum.IsDefined(typeof(DayOfWeek), value))
                {
                    throw new ArgumentOutOfRangeException("EndDayOfWeek", value, "Value not valid for DayOfWeek enumeration");
                }

                endDay = (DayOfWeek)value;
            }
        }

        private void CheckValidTime(string parameter, TimeSpan ts)
        {
            if (ts.Ticks < 0)
            {
                throw new ArgumentOutOfRangeException(parameter, ts, "Value must be greater than or equal to 0");
            }
            else if (ts > MaxTime)
            {
                throw new ArgumentOutOfRangeException(parameter, ts, "Value must be less than " + MaxTime.ToString());
            }
        }

        /// <summary>
        /// StartMinuteOfDay is a value to be interpreted in minutes of the
        /// TimeSpan structure
        /// </summary>
        public double StartMinuteOfDay
        {
            get { return (startTime.TotalMinutes); }
            set 
            {
                TimeSpan ts = TimeSpan.FromMinutes(value);
                CheckValidTime("StartMinuteOfDay", ts);
                startTime = ts;
            }
        }

        /// <summary>
        /// Field for StartMinuteOfDay property is a TimeSpan as a value to represent 
        /// time of day starting at 0 and ending at 1440 minutes
        /// </summary>
        private TimeSpan startTime;


        /// <summary>
        /// EndMinuteOfDay is a value to be interpreted in minutes of the
        /// TimeSpan structure
        /// </summary>
        public double EndMinuteOfDay
        {
            get { return (endTime.TotalMinutes); }
            set 
            {
                TimeSpan ts = TimeSpan.FromMinutes(value);
                CheckValidTime("EndMinuteOfDay", ts);
                endTime = ts;
            }
        }

        /// <summary>
        /// Field for EndMinuteOfDay property is a TimeSpan as a value to represent 
        /// time of day starting at 0 and ending at 1440 minutes
        /// </summary>
        private TimeSpan endTime;

        #endregion


        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public WeeklyTimeBlock()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="startDay">Value is 0 to 6 which maps to 
        /// DayOfWeek with 0 Sunday and 6 Saturday</param>
        /// <param name="startMinute">Value is 0 to 1440 representing 
        /// time of day by minute</param>
        /// <param name="endDay">Value is 0 to 6 which maps to 
        /// DayOfWeek with 0 Sunday and 6 Saturday</param>
        /// <param name="endMinute">Value is 0 to 1440 representing 
        /// time of day by minute</param>
        public WeeklyTimeBlock(int startDay, double startMinute, 
            int endDay, double endMinute)
        {
            StartDayOfWeek = startDay;
            EndDayOfWeek = endDay;
            StartMinuteOfDay = startMinute;
            EndMinuteOfDay = endMinute;
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="startDay">DayOfWeek Sunday to Saturday</param>
        /// <param name="startTime">Time span 0 to MaxTime</param>
        /// <param name="endDay">DayOfWeek Sunday to Saturday</param>
        /// <param name="endTime">Time span 0 to MaxTime</param>
        public WeeklyTimeBlock(DayOfWeek startDay, TimeSpan startTime,
            DayOfWeek endDay, TimeSpan endTime)
        {
            this.startDay = startDay;
            this.endDay = endDay;
            this.CheckValidTime("startTime", startTime);
            this.startTime = startTime;
            this.CheckValidTime("endTime", endTime);
            this.endTime = endTime;

        }

        #region Public Methods

        /// <summary>
        /// Get an array of WeeklyTimeBlocks that are continuous over a given
        /// time block on the calendar.  That is, this function will return
        /// contigous blocks if a compound wrapping schedule is passed.  Otherwise
        /// a passed simple, non-wrapping schedule will have an array returned of 
        /// itself only of length 1.
        /// </summary>
        /// <param name="wtb">WeeklyTimeBlock being tested to see if it wraps</param>
        /// <returns>Array length 1 or 2 is non-wrapping schedule or original wrapping</returns>
        public WeeklyTimeBlock[] GetNonWrappingWeeklyTimeBlocks(WeeklyTimeBlock wtb)
        {
            bool doesWrapTimeOfDayValues = (wtb.startTime >= wtb.endTime);
            bool doesWrapDayOfWeekValues = (wtb.startDay > wtb.endDay);
            if (((wtb.startDay == wtb.endDay) && doesWrapTimeOfDayValues) || doesWrapDayOfWeekValues)
            {
                WeeklyTimeBlock block1 = new WeeklyTimeBlock(0, 0, wtb.EndDayOfWeek, wtb.EndMinuteOfDay);
                WeeklyTimeBlock block2 = new WeeklyTimeBlock(wtb.StartDayOfWeek, wtb.StartMinuteOfDay, 6, WeeklyTimeBlock.MaxMinuteOfDay);
                WeeklyTimeBlock[] contiguousBlocks = { block1, block2 };
                return contiguousBlocks;
            }
            WeeklyTimeBlock[] originalBlock = { wtb };
            return originalBlock;
        }


        /// <summary>
        /// Determine (if relative to the set start and stop day times) if a 
        /// given datetime is contained.
        /// </summary>
        /// <param name="dateTime">DateTime to see if contained in schedule</param>
        /// <returns>True if the DateTime falls within this block</returns>
        public bool Contains(DateTime dateTime)
        {
            CheckValidTime("dateTime", dateTime.TimeOfDay);
            DateTime localTime = dateTime.ToLocalTime();
            WeeklyTimeBlock[] nonWrappingArray = GetNonWrappingWeeklyTimeBlocks(this);
            // Each part is tested here as it stands: splitting a part again (a Sunday 00:00 to
            // 00:00 part counts as wrapping) would recurse without end.
            foreach (WeeklyTimeBlock wtb in nonWrappingArray)
            {

                DayOfWeek currentDay = localTime.DayOfWeek;
                TimeSpan currentTimeOfDay = localTime.TimeOfDay;

                if (currentDay > wtb.startDay && currentDay < wtb.endDay)
                {
                    log.Debug(string.Format("Day is between start and end day of continuous block of days.  Schedule:\n{0}\nContains {1}", ToString(), dateTime.ToString("yyyyMMdd.HHmmss.fff")));
                    return true;
                }

                bool isAfterOrEqualStartTimeOnDay = (currentTimeOfDay >= wtb.startTime);
                bool isBeforeOrEqualEndTimeOnDay = (currentTimeOfDay <= wtb.endTime);

                bool isStartAndEndTheSameDay = (wtb.startDay == wtb.endDay);

                if (isStartAndEndTheSameDay && currentDay == wtb.startDay)
                {
                    if (isAfterOrEqualStartTimeOnDay && isBeforeOrEqualEndTimeOnDay)
                    {
                        log.Debug(string.Format("Specified time is between the start and end time on the same day.  Schedule:\n{0}\nContains {1}", ToString(), dateTime.ToString("yyyyMMdd.HHmmss.fff")));
                        return true;
                    }
                }
                else if (currentDay == wtb.startDay)  // start day of week != end day of week, so we have to check differently
                {
                    if (isAfterOrEqualStartTimeOnDay)
                    {
                        log.Debug(string.Format("Specified time is after start time on the start day.  Schedule:\n{0}\nContains {1}", ToString(), dateTime.ToString("yyyyMMdd.HHmmss.fff")));
                        return true;
                    }
                }
                else if (currentDay == wtb.endDay)
                {
                    if (isBeforeOrEqualEndTimeOnDay)
                    {
                        log.Debug(string.Format("Specified time is before end time on the end day.  Schedule:\n{0}\nContains {1}", ToString(), dateTime.ToString("yyyyMMdd.HHmmss.fff")));
                        return true;
                    }
                }
            }

            log.Debug(ToString() + " DOES NOT CONTAIN dateTime=" + dateTime.ToString("ddd yyyyMMdd.HHmmss.fff") +
                "(DayOfWeek=" + dateTime.DayOfWeek + " TimeOfDay: " + dateTime.TimeOfDay + ")" +
                "localTime=" + localTime.ToString("ddd yyyyMMdd.HHmmss.fff") +
                "(DayOfWeek=" + localTime.DayOfWeek + " TimeOfDay: " + localTime.TimeOfDay + ")");
            return false;
        }

        /// <summary>
        /// String representation of this object
        /// </summary>
        /// <returns>Object data in string form</returns>
        public override string ToString()
        {
            if (startDay == endDay)
            {
                return string.Format("{0} {1} to {2}", startDay, startTime, endTime);
            }

            return string.Format("{0} to {1} {2} to {3}", startDay, endDay, startTime, endTime);
        }
        #endregion

        /// <summary>
        /// Logging instance
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); 
    }
    #endregion

    #region WeeklyTimeBlockCollection
    /// <summary>
    /// Can contain multiple WeeklyTimeBlocks inside this collection.
    /// </summary>
    public class WeeklyTimeBlockCollection : System.Collections.CollectionBase, ISchedule
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public WeeklyTimeBlockCollection() 
        {
        }
        #endregion
        
        #region Properties and Indexers
        
        /// <summary>
        /// Gets or sets the WeeklyTimeBlock at the given index.
        /// </summary>
        public WeeklyTimeBlock this[int index]
        {
            get 
            {
                return ((WeeklyTimeBlock) List[index]);
            }
            set 
            {
                List[index] = value;
            }
        }
        #endregion

        #region Public Methods
        
        /// <summary>
        /// Add(WeeklyTimeBlock item) - This method allow to add object of Type WeeklyTimeBlock.
        /// </summary>
        public void Add(WeeklyTimeBlock item)
        {
            List.Add(item);
        }


        /// <summary>
        /// Contains(DateTime) - This method allow to check if DateTime is contained 
        /// in any of the WeeklySchedule's Weekly Time Blocks in this list.
        /// </summary>
        public bool Contains(DateTime dateTime)
        {
            foreach (WeeklyTimeBlock wtb in this)
            {
                if (wtb.Contains(dateTime))
                {
                    return true;
                }
            }
            return (false);
        }

        /// <summary>
        /// String representation of this object
        /// </summary>
        /// <returns>Object data in string form</returns>
        public override string ToString()
        {
            string[] items = new string[this.Count];
            int i = 0;
            foreach (WeeklyTimeBlock wtb in this)
            {
                items[i++] = wtb.ToString();
            }

            return string.Join("; ", items);
        }

        /// <summary>
        /// Serialize the WeeklyTimeBlockCollection using the given BinaryWriter
        /// </summary>
        /// <param name="writer">BinaryWriter on a stream</param>
        public void LightweightSerialize(BinaryWriter writer)
        {
            writer.Write(Convert.ToByte(this.Count));
            foreach (WeeklyTimeBlock wtb in this)
            {
                writer.Write(Convert.ToUInt32(wtb.StartDayOfWeek));
                writer.Write(Convert.ToUInt32(wtb.StartMinuteOfDay));
                writer.Write(Convert.ToUInt32(wtb.EndDayOfWeek));
                writer.Write(Convert.ToUInt32(wtb.EndMinuteOfDay));
            }
        }
        #endregion
    }
    #endregion

    #region WeeklySchedule
    /// <summary>
    /// A class that can encapsulate a schedule with multiple time blocks 
    /// that can be incorporated into inclusionary collections or additive 
    /// exclusionary collections into a unified scheduling methodology of 
    /// use. 
    /// 
    /// Not well set up for graphical RAD designer!!!  So, use strings primarily 
    /// and only set as Date related attributes as needed.  Be very careful, as 
    /// it is very easy to break XML serialization or to have persistent 
    /// configurations that will be difficult to upgrade(de-serialize).
    /// 
    /// </summary>
    public class WeeklySchedule : Schedule
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public WeeklySchedule() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of the schedule</param>
        /// <param name="blocks">Blocks that make up the schedules</param>
        public WeeklySchedule(string name, params WeeklyTimeBlock[] blocks)
        {
            Name = name;

            foreach (WeeklyTimeBlock wtb in blocks)
            {
                TimeBlocks.Add(wtb);
            }
        }

        #endregion

        #region Public Properties
        
        /// <summary>
        /// Regularly scheduled Weekends are from Saturday after 12:00AM to
        /// Sunday at 11:59PM.
        /// </summary>
        public static WeeklySchedule Weekends
        {
            get
            {
                return new WeeklySchedule("Weekends", new WeeklyTimeBlock(
                    (int)DayOfWeek.Saturday, 0, 
                    (int)DayOfWeek.Sunday, WeeklyTimeBlock.MaxMinuteOfDay));
            }
        }

        /// <summary>
        /// Regularly scheduled Weekdays are from Monday after 12:00AM to
        /// Friday at 11:59PM.
        /// </summary>
        public static WeeklySchedule Weekdays
        {
            get
            {
                return new WeeklySchedule("Weekdays", new WeeklyTimeBlock(
                    (int)DayOfWeek.Monday, 0, 
                    (int)DayOfWeek.Friday, WeeklyTimeBlock.MaxMinuteOfDay));
            }
        }

        /// <summary>
        /// Regularly scheduled Days are from Sunday after 6:00AM to Sunday 
        /// at 6:00PM, and repeated on each successive day of the week.
        /// </summary>
        public static WeeklySchedule Days
        {
            get
            {
                WeeklySchedule schedule = new WeeklySchedule("Days");
                
                foreach (DayOfWeek dayOfWeek in Enum.GetValues(typeof(DayOfWeek)))
                {
                    schedule.TimeBlocks.Add(new WeeklyTimeBlock(dayOfWeek, TimeSpan.FromHours(6), dayOfWeek, TimeSpan.FromHours(18)));
                }
                return schedule;
            }
        }


        /// <summary>
        /// Regularly scheduled Nights are from Sunday after 6:00PM to Monday 
        /// at 6:00AM, and repeated on each successive day of the week.  There 
        /// is a corner situation in which 6:00AM Sunday will be considered part 
        /// of the Saturday night schedule.
        /// </summary>
        public static WeeklySchedule Nights
        {
            get
            {
                WeeklySchedule schedule = new WeeklySchedule("Nights");

                foreach (DayOfWeek dayOfWeek in Enum.GetValues(typeof(DayOfWeek)))
                {
                    DayOfWeek nextDay = (DayOfWeek)(((int)dayOfWeek + 1) % 7);
                    schedule.TimeBlocks.Add(new WeeklyTimeBlock(dayOfWeek, TimeSpan.FromHours(18), nextDay, TimeSpan.FromHours(6)));
                }
                return schedule;
            }
        }

        /// <summary>
        /// DateTime format of "yyyy-MM-dd HH:mm"
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm";


        /// <summary>
        /// Name of this schedule (e.g. "Weekday Night" or "Christmas Holiday").
        /// </summary>
        public string Name = "";

        /// <summary>
        /// TimeBlocks for this schedule, typically
        /// a collection of inclusionary and exclusionary
        /// WeeklyTimeBlocks.
        /// </summary>
        public WeeklyTimeBlockCollection TimeBlocks = new WeeklyTimeBlockCollection();

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns if a given DateTime can be found in this schedule.
        /// </summary>
        /// <param name="dateTime">DateTime to test for contained in schedule</param>
        /// <returns>True if the DateTime falls within any time block</returns>
        public override bool Contains(DateTime dateTime)
        {
        
            return (TimeBlocks.Contains(dateTime));
        
        }

        /// <summary>
        /// String representation of this schedule.
        /// </summary>
        /// <returns>String representation of this schedule</returns>
        public override string ToString()
        {
        
            return (Name + "{" + TimeBlocks.ToString() + "}");
        }

        /// <summary>
        /// LightweightSerialize this schedule (e.g. for the command line list of files).
        /// </summary>
        /// <param name="writer">BinaryWriter on a stream</param>
        public void LightweightSerialize(BinaryWriter writer)
        {
            TimeBlocks.LightweightSerialize(writer);
        }

        #endregion

    }
    #endregion
}
