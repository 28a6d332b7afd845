/*
 * Tests ResilientOperation, which tries a list of AtomicOperation delegates in order until one
 * reports success, and BoundedResilientOperation, which repeats a single delegate until a call
 * limit or a time limit is reached. The three helpers refuse, throw, or double their input, so
 * each test can arrange a known mix of failures.
 */
using System;
using Util;
using Xunit;

namespace Foundation.Tests
{
    public class ResilientOperationTests
    {
        static bool Refuse(object input, out object result) { result = null; return false; }

        static bool Throw(object input, out object result) { throw new InvalidOperationException("down"); }

        static bool Double(object input, out object result) { result = (int)input * 2; return true; }

        [Fact]
        public void TriesOperationsInOrderUntilOneSucceeds()
        {
            ResilientOperation op = new ResilientOperation(Refuse, Throw, Double);
            int failed = 0, excepted = 0;
            op.SingleOperationFailed += (s, e) => failed++;
            // Sums the index of each operation that threw. Only Throw, at index 1, throws, so the
            // total is 1.
            op.SingleOperationExcepted += (s, e) => excepted += ((ResilientOperationEventArgs)e).CurrentOperationIndex;

            op.Execute(21);

            Assert.True(op.Succeeded);
            Assert.Equal(42, op.Result);
            // The index is zero-based: Double is the third operation.
            Assert.Equal(2, op.SuccessfulOperationIndex);
            Assert.Equal(1, failed);
            Assert.Equal(1, excepted);
        }

        [Fact]
        public void ReportsFailureWhenNoneSucceeds()
        {
            ResilientOperation op = new ResilientOperation(Refuse, Throw);
            op.Execute(1);

            Assert.False(op.Succeeded);
            Assert.Equal(-1, op.SuccessfulOperationIndex);
            // When nothing succeeds, the exception from the last operation that threw is kept.
            Assert.Equal("down", op.LastEception.Message);
            // The static form returns null when no operation succeeds.
            Assert.Null(ResilientOperation.Execute(1, Refuse, Throw));
        }

        [Fact]
        public void BoundedRetriesUpToCountOrTime()
        {
            int calls = 0;
            // Succeeds on its third call, and returns the call count as its result.
            AtomicOperation third = delegate(object input, out object result) { result = ++calls; return calls == 3; };
            BoundedResilientOperation counted = new BoundedResilientOperation(5, TimeSpan.Zero, third);
            counted.Execute();
            Assert.True(counted.Succeeded);
            Assert.Equal(3, counted.Result);
            // Three calls in total: the first try plus two retries.
            Assert.Equal(2, counted.RetryCount);

            calls = 0;
            // A limit of 2 calls stops before the succeeding third call, so the result is null.
            Assert.Null(BoundedResilientOperation.Execute(2, TimeSpan.Zero, null, third));
            Assert.Equal(2, calls);

            BoundedResilientOperation timed = new BoundedResilientOperation(TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(10), Refuse);
            DateTime start = DateTime.UtcNow;
            timed.Execute();
            Assert.False(timed.Succeeded);
            Assert.InRange(DateTime.UtcNow - start, TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(2));
            // Refuse always fails, so the run lasts at least the 100 ms limit, retrying every 10
            // ms.
            Assert.True(timed.RetryCount > 1);
        }
    }
}
