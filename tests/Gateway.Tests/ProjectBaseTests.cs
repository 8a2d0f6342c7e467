/*
 * Exercises ProjectBase helpers in isolation. Dictionary is checked for copying, cloning and round
 * trips through XML and NetDataContractSerializer, and Locker for per-key mutual exclusion. The
 * notification tests drive a NotificationSender over an in-memory service whose saves, removes and
 * sends can be made to fail a set number of times. The status test flips a named event and watches
 * EventBasedStatusMonitor call its enable and disable callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using ProjectBase.Configuration;
using ProjectBase.Notification;
using ProjectBase.Status;
using ProjectBase.Threading;
using ProjectBase.Utils;
using Xunit;

namespace Gateway.Tests
{
    public class ProjectBaseTests
    {
        [Fact]
        public void DictionaryCopiesClonesAndRoundTrips()
        {
            var source = new Dictionary<string, string> { { "a", "1" }, { "b", "<x&y>" } };
            var dictionary = new Dictionary(source);
            // Changing the source after construction must not reach the copy; clone["a"] still
            // being "1" shows both the copy and the clone kept the original value.
            source["a"] = "changed";
            var clone = (Dictionary)dictionary.Clone();
            dictionary["c"] = "3";
            Assert.Equal("1", clone["a"]);
            Assert.False(clone.ContainsKey("c"));

            var helper = new XmlHelper<Dictionary>();
            // Passing false leaves out the XML declaration; the "<x&y>" value checks that markup
            // characters survive the round trip.
            var xml = helper.Serialize(dictionary, false);
            Assert.DoesNotContain("<?xml", xml);
            Assert.Equal(dictionary, helper.Deserialize(xml));
            Assert.Empty(helper.Deserialize(helper.Serialize(new Dictionary(), false)));

            var serializer = new NetDataContractSerializer();
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, dictionary);
                stream.Position = 0;
                var back = (Dictionary)serializer.Deserialize(stream);
                Assert.Equal(dictionary, back);
            }
        }

        [Fact]
        public void LockerRunsOneKeyAtATimeAndOtherKeysFreely()
        {
            var locker = new Locker();
            // inside counts threads currently in the action and most records the highest count
            // seen; with one key run at a time it never passes 1.
            int inside = 0, most = 0;
            Action work = () =>
            {
                int now = Interlocked.Increment(ref inside);
                most = Math.Max(most, now);
                Thread.Sleep(50);
                Interlocked.Decrement(ref inside);
            };
            var sameKey = Enumerable.Range(0, 4).Select(i => new Thread(() => locker.SynchronizeAction("k", work))).ToList();
            sameKey.ForEach(t => t.Start());
            sameKey.ForEach(t => t.Join());
            Assert.Equal(1, most);

            // One thread holds key "one" until released, and meanwhile a thread on key "two" must
            // finish within two seconds, showing different keys do not wait on each other.
            using (var entered = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                var holder = new Thread(() => locker.SynchronizeAction("one", () => { entered.Set(); release.Wait(); }));
                holder.Start();
                entered.Wait();
                bool ran = false;
                var other = new Thread(() => locker.SynchronizeAction("two", () => ran = true));
                other.Start();
                Assert.True(other.Join(2000));
                Assert.True(ran);
                release.Set();
                holder.Join();
            }
        }

        private class Item : INotification
        {
            public string Name { get; set; }
            public object NotificationObject { get; set; }
        }

        /// <summary>
        /// Stored is locked because the sender works on another thread. FailSaves and FailRemoves
        /// are decremented on every call and throw while still positive, so a value of 2 fails the
        /// first two calls and lets the third through.
        /// </summary>
        private class MemoryNotificationService : INotificationService
        {
            public readonly List<INotification> Stored = new List<INotification>();
            public int FailSaves;
            public int FailRemoves;

            public INotification CreateNotification(string name) { return new Item { Name = name }; }

            public IEnumerable<INotification> GetNotifications(string name)
            {
                // Filters by name, so a sender asking for "queue" never sees the item stored under
                // "other".
                lock (Stored) return Stored.Where(n => ((Item)n).Name == name).ToList();
            }

            public void RemoveNotification(INotification notification)
            {
                if (FailRemoves-- > 0) throw new InvalidOperationException("remove failed");
                lock (Stored) Stored.Remove(notification);
            }

            public void SaveNotification(INotification notification)
            {
                if (FailSaves-- > 0) throw new InvalidOperationException("save failed");
                lock (Stored) Stored.Add(notification);
            }
        }

        private class Sender : NotificationSender<string, INotificationService>
        {
            public readonly List<string> Sent = new List<string>();
            public int Failures;

            public Sender(INotificationService service) : base(service, "queue")
            {
            }

            protected override void SendNotification(string notification)
            {
                // Works like FailSaves: each send attempt decrements Failures and throws while it
                // is still positive.
                if (Failures-- > 0) throw new InvalidOperationException("send failed");
                lock (Sent) Sent.Add(notification);
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < until) Thread.Sleep(10);
            Assert.True(condition());
        }

        [Fact]
        public void NotificationSenderSendsRetriesAndRemoves()
        {
            var service = new MemoryNotificationService();
            service.Stored.Add(new Item { Name = "queue", NotificationObject = "stored before start" });
            service.Stored.Add(new Item { Name = "other", NotificationObject = "not mine" });
            // Failures = 2 makes the first two send attempts throw, yet all three notifications
            // arrive in order, so failed sends are retried.
            var sender = new Sender(service) { Failures = 2 };
            sender.Start();
            sender.Post("first");
            sender.Post("second");
            WaitFor(() => sender.Sent.Count == 3);
            sender.Stop();
            Assert.Equal(new[] { "stored before start", "first", "second" }, sender.Sent);
            Assert.Equal("not mine", service.Stored.Single().NotificationObject);
        }

        [Fact]
        public void NotificationSenderRetriesFailedStoresUnlessSkipped()
        {
            var service = new MemoryNotificationService { FailSaves = 2 };
            var sender = new Sender(service);
            var failures = new List<Exception>();
            sender.CRUDOperationNotificationFailed += (s, e) => failures.Add(e.Exception);
            sender.Start();
            sender.Post("kept");
            // Both store failures are already reported when Post returns, so Post retries the
            // store on the caller's thread until it succeeds.
            Assert.Equal(2, failures.Count);
            WaitFor(() => sender.Sent.Count == 1 && service.Stored.Count == 0);

            service.FailSaves = 5;
            // This handler runs after the counting one and sets Skip on the first failure, so only
            // one more failure is reported and the notification is sent without being stored.
            sender.CRUDOperationNotificationFailed += (s, e) => e.Skip = true;
            sender.Post("not stored");
            Assert.Equal(3, failures.Count);
            WaitFor(() => sender.Sent.Count == 2);
            sender.Stop();
            Assert.Empty(service.Stored);
        }

        [Fact]
        public void StatusMonitorEnablesDisablesWithCancelAndEnablesAgain()
        {
            // A new GUID in the name keeps parallel runs from sharing the system-wide event.
            string name = "gateway-test-" + Guid.NewGuid();
            var calls = new List<string>();
            CancellationToken enabledToken = CancellationToken.None;
            using (var handle = new EventWaitHandle(false, EventResetMode.ManualReset, name))
            using (var monitor = new EventBasedStatusMonitor(name, Status.Online))
            {
                // The enable callback keeps the token it receives, which must be cancelled once
                // the event is reset.
                monitor.Start(t => { lock (calls) { calls.Add("on"); enabledToken = t; } }, t => { lock (calls) calls.Add("off"); });
                // The event starts unsignalled, and neither callback may run while it stays that
                // way.
                Thread.Sleep(400);
                Assert.Empty(calls);
                handle.Set();
                WaitFor(() => calls.Count == 1);
                Assert.False(enabledToken.IsCancellationRequested);
                handle.Reset();
                WaitFor(() => calls.Count == 2);
                Assert.True(enabledToken.IsCancellationRequested);
                handle.Set();
                WaitFor(() => calls.Count == 3);
                Assert.Equal(new[] { "on", "off", "on" }, calls);
            }
        }
    }
}
