/*
 * Runs the same timing theories against Scheduler and DedicatedScheduler: recurring and one-off
 * tasks, unscheduling, a long run that must not be started again, and suspend and resume. The
 * WeeklyTimeBlock tests check containment, including blocks that wrap past the end of the day or
 * the week, and round-trip a WeeklySchedule through XmlSerializer and its compact binary form. The
 * scheduler tests poll with bounded waits and loose ranges, because tick and recurrence timing is
 * not exact.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Util;
using Xunit;

namespace Foundation.Tests
{
    public class SchedulerTests
    {
        /// <summary>
        /// Every task recurs every 200 ms and carries its name plus "-data" as its task data.
        /// </summary>
        static ScheduledTask Every(string name, RecurringRelativeSchedule.RecurrenceType type, EventHandler run)
        {
            return new ScheduledTask(new RecurringRelativeSchedule(TimeSpan.FromMilliseconds(200), type), new Util.Task(name, run, name + "-data"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RunsDueTasksEverySpanUntilUnscheduledOrDisposed(bool dedicated)
        {
            TimeSpan period = TimeSpan.FromMilliseconds(20);
            // The 20 ms tick is ten times shorter than the recurrence, so a task must run on its
            // span and not on every tick.
            Scheduler scheduler = dedicated ? new DedicatedScheduler(SystemLog.Trace(), period) : new Scheduler(SystemLog.Trace(), period);
            int kept = 0, once = 0, dropped = 0;
            object data = null;
            ScheduledTask keptTask = Every("kept", RecurringRelativeSchedule.RecurrenceType.RecurRelativeToStart,
                (s, e) => { data = ((TaskEventArgs)e).Task.TaskData; Interlocked.Increment(ref kept); });
            ScheduledTask droppedTask = Every("dropped", RecurringRelativeSchedule.RecurrenceType.RecurRelativeToStart, (s, e) => Interlocked.Increment(ref dropped));
            try
            {
                scheduler.Schedule(keptTask);
                scheduler.Schedule(droppedTask);
                scheduler.Schedule(Every("once", RecurringRelativeSchedule.RecurrenceType.OccurOnce, (s, e) => Interlocked.Increment(ref once)));
                DateTime end = DateTime.Now.AddSeconds(5);
                while (dropped == 0 && DateTime.Now < end) Thread.Sleep(10);
                scheduler.Unschedule(droppedTask);
                // Lets any run already under way finish before the counts are taken.
                Thread.Sleep(100);
                int droppedRuns = dropped, keptBefore = kept;
                // A 200 ms span on a 20 ms tick: about five runs in a second, not fifty.
                Thread.Sleep(1000);

                Assert.Equal(droppedRuns, dropped);
                Assert.InRange(kept - keptBefore, 2, 10);
                // The OccurOnce task runs exactly once across the whole test.
                Assert.Equal(1, once);
                Assert.Equal("kept-data", data);
            }
            finally
            {
                scheduler.Dispose();
            }
            // After Dispose, no further runs occur and no tasks remain.
            int keptRuns = kept;
            Thread.Sleep(100);
            Assert.Equal(keptRuns, kept);
            Assert.Equal(0, scheduler.TaskCount);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ARunLongerThanTheTickIsNotQueuedAgain(bool dedicated)
        {
            TimeSpan tick = TimeSpan.FromMilliseconds(20);
            Scheduler scheduler = dedicated ? new DedicatedScheduler(SystemLog.Trace(), tick) : new Scheduler(SystemLog.Trace(), tick);
            int runs = 0;
            try
            {
                // The run sleeps 300 ms, about fifteen ticks, during which the one-off task must
                // not be started again.
                scheduler.Schedule(Every("once", RecurringRelativeSchedule.RecurrenceType.OccurOnce, (s, e) => { Interlocked.Increment(ref runs); Thread.Sleep(300); }));
                DateTime end = DateTime.Now.AddSeconds(5);
                while (runs == 0 && DateTime.Now < end) Thread.Sleep(10);
                // Waits well past the end of the run, so a second start would have shown up in the
                // count.
                Thread.Sleep(700);
                Assert.Equal(1, runs);
            }
            finally
            {
                scheduler.Dispose();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SuspendStopsTheTasksUntilResume(bool dedicated)
        {
            TimeSpan tick = TimeSpan.FromMilliseconds(100);
            Scheduler scheduler = dedicated ? new DedicatedScheduler(SystemLog.Trace(), tick) : new Scheduler(SystemLog.Trace(), tick);
            int runs = 0;
            try
            {
                scheduler.Schedule(Every("t", RecurringRelativeSchedule.RecurrenceType.RecurRelativeToStart, (s, e) => Interlocked.Increment(ref runs)));
                scheduler.Suspend();
                Thread.Sleep(250); // a tick already under way may still run its task
                int before = runs;
                // While suspended, no runs occur for 700 ms, about seven ticks.
                Thread.Sleep(700);
                Assert.Equal(before, runs);
                scheduler.Resume();
                DateTime end = DateTime.Now.AddSeconds(5);
                while (runs == before && DateTime.Now < end) Thread.Sleep(10);
                Assert.True(runs > before);
            }
            finally
            {
                scheduler.Dispose();
            }
        }
    }

    public class WeeklyScheduleTests
    {
        // 7 January 2024 is a Sunday.
        static DateTime At(DayOfWeek day, int hour, int minute)
        {
            // Adding the DayOfWeek value to the base day gives a date in the same week for each
            // day.
            return new DateTime(2024, 1, 7 + (int)day, hour, minute, 0, DateTimeKind.Local);
        }

        [Fact]
        public void BlocksContainTimesIncludingWrappingOnes()
        {
            // The int constructor takes day numbers and minutes after midnight: 9 * 60 = 540 is
            // 09:00.
            WeeklyTimeBlock plain = new WeeklyTimeBlock((int)DayOfWeek.Monday, 9 * 60, (int)DayOfWeek.Wednesday, 17 * 60);
            Assert.True(plain.Contains(At(DayOfWeek.Tuesday, 3, 0)));
            // The end time is inclusive: Wednesday at exactly 17:00 is inside the block.
            Assert.True(plain.Contains(At(DayOfWeek.Wednesday, 17, 0)));
            Assert.False(plain.Contains(At(DayOfWeek.Monday, 8, 59)));

            // The TimeSpan overload builds a block that wraps from Saturday, past the week's end,
            // into Sunday and Monday.
            WeeklyTimeBlock overWeekend = new WeeklyTimeBlock(DayOfWeek.Friday, TimeSpan.FromHours(18), DayOfWeek.Monday, TimeSpan.FromHours(6));
            Assert.True(overWeekend.Contains(At(DayOfWeek.Saturday, 12, 0)));
            Assert.True(overWeekend.Contains(At(DayOfWeek.Sunday, 12, 0)));
            Assert.False(overWeekend.Contains(At(DayOfWeek.Monday, 7, 0)));

            // The end is earlier than the start on the same day, so the block runs from Tuesday
            // 22:00 around the week to Tuesday 02:00, leaving Tuesday midday outside.
            WeeklyTimeBlock overMidnight = new WeeklyTimeBlock((int)DayOfWeek.Tuesday, 22 * 60, (int)DayOfWeek.Tuesday, 2 * 60);
            Assert.True(overMidnight.Contains(At(DayOfWeek.Tuesday, 1, 0)));
            Assert.True(overMidnight.Contains(At(DayOfWeek.Tuesday, 23, 0)));
            Assert.False(overMidnight.Contains(At(DayOfWeek.Tuesday, 12, 0)));
        }

        [Fact]
        public void BlockEndingSundayMidnightAnswers()
        {
            // An end of Sunday, minute 0, is the very start of the week. Sunday 00:00 still counts
            // as inside, while 00:01 is outside.
            WeeklyTimeBlock saturdayEvening = new WeeklyTimeBlock((int)DayOfWeek.Saturday, 18 * 60, (int)DayOfWeek.Sunday, 0);
            Assert.True(saturdayEvening.Contains(At(DayOfWeek.Saturday, 23, 59)));
            Assert.True(saturdayEvening.Contains(At(DayOfWeek.Sunday, 0, 0)));
            Assert.False(saturdayEvening.Contains(At(DayOfWeek.Sunday, 0, 1)));
            Assert.False(saturdayEvening.Contains(At(DayOfWeek.Saturday, 17, 0)));
        }

        [Fact]
        public void RoundTripsThroughXmlAndWritesLightweightForm()
        {
            WeeklySchedule schedule = new WeeklySchedule("late",
                new WeeklyTimeBlock((int)DayOfWeek.Saturday, 18 * 60, (int)DayOfWeek.Sunday, 0),
                new WeeklyTimeBlock((int)DayOfWeek.Monday, 9 * 60, (int)DayOfWeek.Monday, 17 * 60));
            // The serializer is built for the base type Schedule, yet it writes and reads back a
            // WeeklySchedule.
            XmlSerializer serializer = new XmlSerializer(typeof(Schedule));
            StringWriter xml = new StringWriter();
            serializer.Serialize(xml, schedule);

            WeeklySchedule back = (WeeklySchedule)serializer.Deserialize(new StringReader(xml.ToString()));

            Assert.Equal(schedule.ToString(), back.ToString());
            Assert.True(back.Contains(At(DayOfWeek.Monday, 12, 0)));
            Assert.False(back.Contains(At(DayOfWeek.Monday, 18, 0)));

            MemoryStream stream = new MemoryStream();
            back.LightweightSerialize(new BinaryWriter(stream));
            BinaryReader reader = new BinaryReader(new MemoryStream(stream.ToArray()));
            // The binary form is a count byte (2), then four UInt32 values per block: start day,
            // start minute, end day and end minute. So 6, 1080 and 0, 0 is Saturday 18:00 to
            // Sunday 00:00, and 1, 540 and 1, 1020 is Monday 09:00 to 17:00.
            Assert.Equal(2, reader.ReadByte());
            Assert.Equal(new uint[] { 6, 1080, 0, 0, 1, 540, 1, 1020 },
                Array.ConvertAll(new uint[8], u => reader.ReadUInt32()));
        }
    }
}
