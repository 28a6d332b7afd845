/*
 * Tests SingleProgramInstance's single-instance guard and DisposableBase's release rules. Resource
 * counts each release call in instance and static counters. The static counters are shared by the
 * two DisposableBase tests and reset at the start of each.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AldeVex;
using Xunit;

namespace Foundation.Tests
{
    public class SystemTests
    {
        // The constructor is private: RunApplication is the only public way in, and a second
        // RunApplication would raise the other process's window through user32.
        static bool SecondHolderIsSingle(Guid id)
        {
            ConstructorInfo ctor = typeof(SingleProgramInstance).GetConstructor(
                BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Guid) }, null);
            using (SingleProgramInstance other = (SingleProgramInstance)ctor.Invoke(new object[] { id }))
                return other.IsSingleInstance;
        }

        [Fact]
        public void RunApplicationRunsTheFirstInstanceAndRefusesASecondHolder()
        {
            Guid id = Guid.NewGuid();
            // secondSingle starts true, so the test fails if the Shown handler never runs.
            bool ran = false, secondSingle = true;
            using (Form form = new Form())
            {
                form.Shown += delegate
                {
                    ran = true;
                    secondSingle = SecondHolderIsSingle(id);
                    // The check above runs while RunApplication still holds the id. Closing the
                    // form then lets RunApplication return.
                    form.Close();
                };
                SingleProgramInstance.RunApplication(form, id);
            }
            Assert.True(ran);
            Assert.False(secondSingle);
        }

        class Resource : DisposableBase
        {
            public static int Unmanaged, AllManaged;
            public int Managed, Failures;

            protected override void ReleaseManagedResources()
            {
                Managed++;
                AllManaged++;
                // Failures-- compares before it decrements. With Failures = 1, the first call
                // throws and the second, seeing 0, returns normally.
                if (Failures-- > 0) throw new InvalidOperationException("release failed");
            }

            protected override void ReleaseUnmanagedResources()
            {
                // Interlocked, because the finalizer thread may make this call.
                Interlocked.Increment(ref Unmanaged);
            }

            public void Use()
            {
                CheckDisposed();
            }
        }

        [Fact]
        public void DisposableBaseReleasesOnceAndAgainAfterAFailure()
        {
            Resource.Unmanaged = 0;
            Resource r = new Resource();
            r.Use();
            r.Dispose();
            r.Dispose();
            Assert.Equal(1, r.Managed);
            Assert.Equal(1, Resource.Unmanaged);
            Assert.Throws<ObjectDisposedException>(() => r.Use());

            Resource failing = new Resource { Failures = 1 };
            // The failing managed release does not escape Dispose, but the unmanaged release still
            // runs. The object is not marked disposed, so Use still works, and a second Dispose
            // repeats both releases.
            failing.Dispose();
            Assert.Equal(2, Resource.Unmanaged);
            failing.Use();
            failing.Dispose();
            Assert.Equal(2, failing.Managed);
            Assert.Equal(3, Resource.Unmanaged);
            Assert.Throws<ObjectDisposedException>(() => failing.Use());
        }

        [Fact]
        public void DisposableBaseFinalizerReleasesOnlyUnmanagedResources()
        {
            Resource.Unmanaged = Resource.AllManaged = 0;
            // Made on another thread so that no stack still refers to it when the GC runs.
            Thread t = new Thread(() => new Resource().Use());
            t.Start();
            t.Join();
            // Collects up to five times, stopping once the finalizer has counted. AllManaged
            // staying 0 shows that finalization skipped the managed release.
            for (int i = 0; i < 5 && Resource.Unmanaged == 0; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            Assert.Equal(1, Resource.Unmanaged);
            Assert.Equal(0, Resource.AllManaged);
        }
    }
}
