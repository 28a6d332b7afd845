/*
 * Covers the queue and worker-thread utilities: ActiveQueue delivering items on its own named
 * thread, BlockingQueue waking blocked readers, Surrogate moving an event onto a queue thread, a
 * QueuingThread subclass draining pushed data, ThresholdDetector edges and ReducingList trimming
 * and averaging. Most tests hold the consumer on a ManualResetEvent so that a backlog builds while
 * the test enqueues, then open it and poll with a bounded wait. Each finally block opens the gate
 * again before disposing, so a failed assertion does not leave the worker thread blocked for its
 * full timeout.
 */
using System;
using System.Collections;
using System.Threading;
using AldeVex.Util;
using Util;
using Xunit;

namespace Foundation.Tests
{
    public class ActiveQueueTests
    {
        /// <summary>
        /// Polls every 10 ms until the condition holds or 5 seconds pass; it returns quietly on
        /// timeout, so the assertion that follows is what reports the failure.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!done() && DateTime.Now < end) Thread.Sleep(10);
        }

        [Fact]
        public void DeliversInOrderOnItsThread_ReportsHandlerFaults_RejectsAfterDispose()
        {
            ActiveQueue q = new ActiveQueue("order");
            // Synchronized because the handler adds items on the queue's thread while the test
            // thread reads the list.
            ArrayList seen = ArrayList.Synchronized(new ArrayList());
            Exception fault = null;
            string threadName = null;
            // Item 1 throws inside the handler; the test expects delivery to go on with 2 and 3
            // and the exception to arrive through DequeueException instead.
            q.ObjectDequeued += (s, o) => { threadName = Thread.CurrentThread.Name; seen.Add(o); if ((int)o == 1) throw new InvalidOperationException("one"); };
            q.DequeueException += (s, e) => fault = e;
            for (int i = 0; i < 4; i++) q.Enqueue(i);
            WaitFor(() => seen.Count == 4);
            q.Dispose();
            // A second Dispose must not throw.
            q.Dispose();

            // All four items arrive in enqueue order, even though the handler failed on item 1.
            Assert.Equal(new object[] { 0, 1, 2, 3 }, seen.ToArray());
            // The delivering thread is named "ActiveQueue: " followed by the name passed to the
            // constructor.
            Assert.Equal("ActiveQueue: order", threadName);
            Assert.Equal("one", fault.Message);
            Assert.Throws<ObjectDisposedException>(() => q.Enqueue(4));
        }

        [Fact]
        public void ThresholdExceededOnceWhileBackedUp_NormalOnceDrained()
        {
            ActiveQueue q = new ActiveQueue("threshold");
            ManualResetEvent entered = new ManualResetEvent(false), gate = new ManualResetEvent(false);
            int exceeded = 0, normal = 0, done = 0;
            q.WarningThreshold = 3;
            // Item 0 enters the handler and then blocks on the gate, so every later item waits in
            // the queue.
            q.ObjectDequeued += (s, o) => { entered.Set(); gate.WaitOne(5000); Interlocked.Increment(ref done); };
            q.ThresholdExceeded += (s, n) => Interlocked.Increment(ref exceeded);
            q.ThresholdNormal += (s, n) => Interlocked.Increment(ref normal);
            try
            {
                q.Enqueue(0);
                // Waiting here ensures item 0 has already left the queue, so the seven items that
                // follow build a backlog of seven, well over the threshold of 3.
                Assert.True(entered.WaitOne(5000));
                for (int i = 1; i < 8; i++) q.Enqueue(i);
                // This is checked right after the enqueues with no wait, so the event must be
                // raised before Enqueue returns. It fires once even though several enqueues push
                // the backlog past the threshold.
                Assert.Equal(1, exceeded);
                Assert.Equal(0, normal);
                gate.Set();
                WaitFor(() => done == 8);
                Assert.Equal(1, exceeded);
                // Once the backlog drains, Normal fires once and Exceeded does not fire again.
                Assert.Equal(1, normal);
            }
            finally
            {
                // Opened again here so that the handler thread is not left waiting if an assertion
                // above failed before the gate was set.
                gate.Set();
                q.Dispose();
            }
        }

        [Fact]
        public void ReleaseWakesEveryBlockedDequeue()
        {
            BlockingQueue queue = new BlockingQueue();
            int back = 0;
            Thread[] waiters = new Thread[2];
            for (int i = 0; i < waiters.Length; i++)
            {
                // Each thread blocks in Dequeue on the empty queue. They are background threads,
                // so they cannot keep the process alive if Release never wakes them.
                waiters[i] = new Thread(() => { queue.Dequeue(); Interlocked.Increment(ref back); }) { IsBackground = true };
                waiters[i].Start();
            }
            Func<bool> blocked = () => Array.TrueForAll(waiters, t => (t.ThreadState & ThreadState.WaitSleepJoin) != 0);
            WaitFor(blocked);
            // The pause and the second check give both threads time to reach the wait inside
            // Dequeue before Release is called.
            Thread.Sleep(200);
            WaitFor(blocked);

            // A single Release must wake both waiters, so back reaches 2.
            queue.Release();
            WaitFor(() => back == 2);
            Assert.Equal(2, back);
        }

        [Fact]
        public void SurrogateHandsEventToItsQueueThread()
        {
            Surrogate surrogate = new Surrogate("handoff");
            ManualResetEvent got = new ManualResetEvent(false);
            object sender = null;
            EventArgs args = null;
            Thread thread = null;
            surrogate.HandoffHandler += (s, e) => { sender = s; args = e; thread = Thread.CurrentThread; got.Set(); };
            // The delegate is taken once and reused after Dispose, to show that the same bound
            // handler then throws.
            EventHandler bound = surrogate.EventHandler;
            EventArgs raised = new EventArgs();

            // Invoked the way an event source would raise it; the handler then runs asynchronously
            // on the surrogate's queue thread.
            bound("source", raised);

            Assert.True(got.WaitOne(5000));
            Assert.Equal("source", sender);
            // The handler receives the same sender and the same EventArgs instance, but runs on a
            // different thread from the raiser.
            Assert.Same(raised, args);
            Assert.NotSame(Thread.CurrentThread, thread);
            surrogate.Dispose();
            Assert.Throws<ObjectDisposedException>(() => bound("source", raised));
        }
    }

    public class QueuingThreadTests
    {
        /// <summary>
        /// Records which QueuingThread overrides are called and on which thread, and collects every
        /// item it pops.
        /// </summary>
        class Collector : QueuingThread
        {
            public ArrayList Items = ArrayList.Synchronized(new ArrayList());
            public ManualResetEvent Gate = new ManualResetEvent(false);
            public bool Initialized, ShutDown;
            public string ThreadSeen;

            public Collector(ILogger log) : base("collector", log) { }

            public override void InitializeComponent() { Initialized = true; }

            public override void ProcessAvailableData()
            {
                ThreadSeen = Thread.CurrentThread.Name;
                // Holding here lets the test push a full backlog before anything is popped. The
                // loop then drains until PopData returns null.
                Gate.WaitOne(5000);
                object o;
                while ((o = PopData()) != null) Items.Add(o);
            }

            public override void ThreadShutdownComplete() { ShutDown = true; }
        }

        [Fact]
        public void ProcessesPushedDataOnItsThread_WithThresholdEvents()
        {
            Collector c = new Collector(SystemLog.Trace());
            int max = 0, min = 0;
            c.MaxDataThreshold = 3;
            c.MinDataThreshold = 1;
            // With a maximum of 3 and four items pushed, MaxDataThreshold fires once. It is
            // checked with no wait, so it is raised before PushData returns.
            c.MaxDataThresholdEvent += () => max++;
            c.MinDataThresholdEvent += () => min++;
            try
            {
                c.StartProcessing();
                for (int i = 0; i < 4; i++) c.PushData(i);
                Assert.Equal(1, max);
                Assert.Equal(0, min);
                c.Gate.Set();
                DateTime end = DateTime.Now.AddSeconds(5);
                while (c.Items.Count < 4 && DateTime.Now < end) Thread.Sleep(10);
            }
            finally
            {
                c.Gate.Set();
                // The assertions after this call rely on the thread's shutdown having completed by
                // the time it returns.
                c.ShutdownProcessing(true);
            }

            Assert.Equal(new object[] { 0, 1, 2, 3 }, c.Items.ToArray());
            // The min event fires once, as the drained backlog falls back to the minimum of 1.
            Assert.Equal(1, min);
            Assert.True(c.Initialized);
            Assert.Equal("collector", c.ThreadSeen);
            Assert.True(c.ShutDown);
            Assert.Equal(QueuingThread.ThreadState.THREAD_STATE_SHUTDOWN, c.CurrentState);
        }

        [Fact]
        public void ShutsDownWithoutALogger()
        {
            // Runs with a null logger. The gate is opened first so that ProcessAvailableData does
            // not wait out its 5 seconds, and Dispose alone must drive the thread to the shutdown
            // state.
            Collector c = new Collector(null);
            c.Gate.Set();
            c.PushData("a");
            c.Dispose();
            Assert.Equal(QueuingThread.ThreadState.THREAD_STATE_SHUTDOWN, c.CurrentState);
            Assert.True(c.ShutDown);
        }
    }

    public class ThresholdAndReducingListTests
    {
        [Fact]
        public void DetectorReportsEdgesForBothNormalConditions()
        {
            ThresholdDetector below = new ThresholdDetector(ThresholdDetector.NormalCondition.LessThanThreshold, 5);
            ThresholdDetector above = new ThresholdDetector(ThresholdDetector.NormalCondition.GreaterThanThreshold, 10.0);
            ThresholdDetector.Transition N = ThresholdDetector.Transition.NoChange, X = ThresholdDetector.Transition.Exceeded, R = ThresholdDetector.Transition.Normal;

            // Trace for the threshold of 5: 3 is normal (N), 6 crosses over (X), 7 stays over (N),
            // 5 counts as back to normal (R), and 4 stays normal (N). Only changes are reported,
            // and a value equal to the threshold counts as normal.
            Assert.Equal(new[] { N, X, N, R, N }, Array.ConvertAll(new[] { 3, 6, 7, 5, 4 }, v => below.DetectTransition(v)));
            // The mirror case, where normal means above 10: 12 N, 9 X, 8 N, and 10 returns to
            // normal, R.
            Assert.Equal(new[] { N, X, N, R }, Array.ConvertAll(new[] { 12.0, 9.0, 8.0, 10.0 }, v => above.DetectTransition(v)));
        }

        [Fact]
        public void ListKeepsMaxElementsAndAverages()
        {
            ReducingList ints = ReducingList.CreateAveragingInt32List();
            ints.MaxElements = 3;
            foreach (int i in new[] { 1, 2, 3, 5 }) ints.Add(i);
            // Adding a fourth item over the cap of 3 drops the oldest, 1. The average of 2, 3 and
            // 5 is 10/3, reported as 3.
            Assert.Equal(new IComparable[] { 2, 3, 5 }, ints.ToArray());
            Assert.Equal(3, ints.GetValue());

            // Inserting at the front pushes the list to four items, so the last one (5) is
            // dropped, giving 9, 2, 3.
            ints.Insert(0, 9);
            Assert.Equal(new IComparable[] { 9, 2, 3 }, ints.ToArray());
            // Inserting at the end drops the first item (9) instead, leaving 2, 3, 7 with an
            // average of 12/3 = 4.
            ints.Insert(ints.Count, 7);
            Assert.Equal(new IComparable[] { 2, 3, 7 }, ints.ToArray());
            Assert.Equal(4, ints.GetValue());

            // The clone keeps the cap of 3, so adding 11 to it drops 2.
            ReducingList copy = ints.Clone();
            Assert.Equal(3, copy.MaxElements);
            copy.Add(11);
            Assert.Equal(new IComparable[] { 3, 7, 11 }, copy.ToArray());
        }
    }
}
