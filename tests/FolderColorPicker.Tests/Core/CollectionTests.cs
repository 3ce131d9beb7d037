/*
 * Checks the collection types: the events ObservableList, ObservableLinkedList and ObservableQueue
 * raise, traced through Describe as action@index:items; how the thread-safe lists deliver events
 * to handlers on their own thread and to handlers owned by another dispatcher's thread;
 * KeyedCollectionExtended lookups below and above its threshold; the named flag lists; and the
 * dictionary extensions. The cross-thread test needs a dispatcher of its own, so one runs on a
 * background thread until the test ends its frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Common.Core.Collections;
using Xunit;

namespace FolderColorPicker.Tests.Core
{
    public class CollectionTests
    {
        static string Describe(NotifyCollectionChangedEventArgs e)
        {
            // Adds carry NewItems, removes OldItems, Reset neither, which yields "Reset@-1:".
            var items = (IList)e.NewItems ?? e.OldItems ?? new object[0];
            // Removes report their position in OldStartingIndex, the rest in NewStartingIndex; -1
            // means no position.
            int index = e.Action == NotifyCollectionChangedAction.Remove ? e.OldStartingIndex : e.NewStartingIndex;
            return e.Action + "@" + index + ":" + string.Join(",", items.Cast<object>());
        }

        [Fact]
        public void ObservableListReportsActionIndexAndItems()
        {
            var list = new ObservableList<string>();
            var seen = new List<string>();
            list.CollectionChanged += (s, e) => seen.Add(Describe(e));
            list.Add("a");
            list.AddRange(new[] { "b", "c" });
            // Trace: [a], then [a,b,c]; x at 1 gives [a,x,b,c]; y,z at 0 give [y,z,a,x,b,c]; x
            // leaves from index 3, y from 0, then a,b from 1 leaving [z,c]; RemoveAll drops c
            // without an index, and Clear raises Reset.
            list.Insert(1, "x");
            list.InsertRange(0, new[] { "y", "z" });
            list.Remove("x");
            list.RemoveAt(0);
            list.RemoveRange(1, 2);
            list.RemoveAll(v => v == "c");
            list.Clear();
            int made = 0;
            // A lazy sequence that yields new names on each pass: the events show n0,n1 then n2,n3
            // only if each range call reads its source once for both the list and the event.
            var fresh = Enumerable.Range(0, 2).Select(i => "n" + made++);
            list.AddRange(fresh);
            list.InsertRange(0, fresh);
            Assert.Equal(new[] { "Add@0:a", "Add@1:b,c", "Add@1:x", "Add@0:y,z", "Remove@3:x", "Remove@0:y",
                "Remove@1:a,b", "Remove@-1:c", "Reset@-1:", "Add@0:n0,n1", "Add@0:n2,n3" }, seen);
            Assert.Equal(new[] { "n2", "n3", "n0", "n1" }, list);
        }

        [Fact]
        public void ObservableListFailedRemovalsRaiseNothing()
        {
            var list = new ObservableList<int> { 1, 2 };
            int events = 0;
            list.CollectionChanged += (s, e) => events++;
            // Removing an absent value changes nothing; out-of-range RemoveAt and RemoveRange
            // throw, and none of the three raises an event or alters the list.
            list.Remove(7);
            Assert.Throws<ArgumentOutOfRangeException>(() => list.RemoveAt(2));
            Assert.Throws<ArgumentException>(() => list.RemoveRange(1, 2));
            Assert.Equal(0, events);
            Assert.Equal(new[] { 1, 2 }, list);
        }

        [Fact]
        public void ObservableLinkedListReportsActionAndItems()
        {
            var list = new ObservableLinkedList<string>();
            var seen = new List<string>();
            list.CollectionChanged += (s, e) => seen.Add(Describe(e));
            var b = list.AddLast("b");
            list.AddFirst("a");
            list.AddAfter(b, "d");
            // list.Last is d here, so c goes between b and d: [a,b,c,d]; linked-list events never
            // carry an index.
            list.AddBefore(list.Last, new LinkedListNode<string>("c"));
            list.RemoveFirst();
            list.RemoveLast();
            list.Remove(b);
            Assert.True(list.Remove("c"));
            list.AddLast("e");
            list.Clear();
            Assert.Equal(new[] { "Add@-1:b", "Add@-1:a", "Add@-1:d", "Add@-1:c", "Remove@-1:a", "Remove@-1:d",
                "Remove@-1:b", "Remove@-1:c", "Add@-1:e", "Reset@-1:" }, seen);
            Assert.Equal(0, list.Count);
        }

        [Fact]
        public void ObservableQueueReportsEnqueueAndDequeue()
        {
            var queue = new ObservableQueue<int>();
            var seen = new List<string>();
            queue.CollectionChanged += (s, e) => seen.Add(Describe(e));
            queue.Enqueue(1);
            queue.Enqueue(2);
            Assert.Equal(1, queue.Dequeue());
            Assert.Equal(new[] { 2 }, queue);
            Assert.Equal(2, queue.Dequeue());
            // Dequeue on an empty queue throws and raises nothing.
            Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
            Assert.Equal(new[] { "Add@-1:1", "Add@-1:2", "Remove@-1:1", "Remove@-1:2" }, seen);
        }

        /// <summary>
        /// A DispatcherObject belongs to the thread that made it; CheckAccess tells whether the
        /// handler runs on that thread.
        /// </summary>
        class DispatcherListener : DispatcherObject
        {
            public readonly List<string> Seen = new List<string>();
            public readonly ManualResetEventSlim Got = new ManualResetEventSlim();
            public void OnChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                Seen.Add(e.Action + (CheckAccess() ? " on own thread" : " on caller thread"));
                Got.Set();
            }
        }

        [Fact]
        public void ThreadSafeListsGiveHandlersOnTheirOwnThreadTheExactEvent()
        {
            var own = new DispatcherListener();
            var plain = new List<string>();
            var list = new ThreadSafeObservableList<int>();
            var linked = new ThreadSafeObservableLinkedList<int>();
            list.CollectionChanged += own.OnChanged;
            list.CollectionChanged += (s, e) => plain.Add(Describe(e));
            linked.CollectionChanged += own.OnChanged;
            linked.CollectionChanged += (s, e) => plain.Add(Describe(e));
            // Both changes happen on the listener's own thread, so it gets the exact Add event
            // there, and the plain lambda gets full Add details with index and items.
            list.Add(5);
            linked.AddLast(6);
            Assert.Equal(new[] { "Add on own thread", "Add on own thread" }, own.Seen);
            Assert.Equal(new[] { "Add@0:5", "Add@-1:6" }, plain);
        }

        [Fact]
        public void ThreadSafeListsHandHandlerOnOtherDispatcherAReset()
        {
            DispatcherListener listener = null;
            var ready = new ManualResetEventSlim();
            DispatcherFrame frame = null;
            // Mono's DispatcherObject doesn't make its thread's Dispatcher (it stays null until that
            // thread reads Dispatcher.CurrentDispatcher), and Dispatcher.Run pushes one static frame
            // shared by all threads: make the dispatcher before handing the listener out, and run a
            // frame of our own.
            var thread = new Thread(() =>
            {
                var dispatcher = Dispatcher.CurrentDispatcher;
                frame = new DispatcherFrame();
                listener = new DispatcherListener();
                ready.Set();
                Dispatcher.PushFrame(frame);
            }) { IsBackground = true };
            // ready guarantees the dispatcher and listener exist before the test subscribes.
            thread.Start();
            ready.Wait();
            try
            {
                var list = new ThreadSafeObservableList<int>();
                var linked = new ThreadSafeObservableLinkedList<int>();
                list.CollectionChanged += listener.OnChanged;
                linked.CollectionChanged += listener.OnChanged;
                // The listener's thread differs from this one: it gets a Reset instead of the Add,
                // delivered on its own thread.
                list.Add(5);
                Assert.True(listener.Got.Wait(5000));
                // Cleared so the next wait sees the linked list's event, not the list's.
                listener.Got.Reset();
                linked.AddLast(6);
                Assert.True(listener.Got.Wait(5000));
                Assert.Equal(new[] { "Reset on own thread", "Reset on own thread" }, listener.Seen);
            }
            finally
            {
                // Ending the frame through the listener's own dispatcher lets PushFrame return so
                // the thread can finish.
                listener.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() => frame.Continue = false));
                thread.Join(5000);
            }
        }

        class Person { public string Name; public int Age; }
        class People : KeyedCollectionExtended<string, Person>
        {
            /// <summary>
            /// Keys compare ignoring case; the threshold goes to the base together with the
            /// comparer.
            /// </summary>
            public People(int threshold) : base(StringComparer.OrdinalIgnoreCase, threshold) { }
            protected override string GetKeyForItem(Person item) { return item.Name; }
        }

        [Theory]
        [InlineData(10)] // linear scan, no dictionary yet
        [InlineData(0)]  // dictionary from the first item
        public void KeyedCollectionLooksUpBelowAndAboveThreshold(int threshold)
        {
            var people = new People(threshold) { new Person { Name = "Ann", Age = 30 }, new Person { Name = "Bob", Age = 40 } };
            Person found;
            // BOB finds Bob because of the ignore-case comparer.
            Assert.True(people.TryGetValue("BOB", out found));
            Assert.Equal(40, found.Age);
            Assert.False(people.TryGetValue("Cid", out found));
            Assert.Null(found);
            // Sorted because the order of Keys is not asserted.
            Assert.Equal(new[] { "Ann", "Bob" }, people.Keys.OrderBy(k => k));

            // The non-generic view answers with object values and the same case-insensitive keys.
            IKeyedCollection<string> untyped = people;
            object value;
            Assert.True(untyped.TryGetValue("ann", out value));
            Assert.Equal(30, ((Person)value).Age);
            Assert.False(untyped.TryGetValue("Cid", out value));
            Assert.Null(value);
            Assert.Same(people["bob"], untyped["Bob"]);
            Assert.True(untyped.Contains("ANN"));
            Assert.True(untyped.Remove("Ann"));
            // After Remove the indexer throws rather than returning null.
            Assert.Throws<KeyNotFoundException>(() => untyped["Ann"]);
        }

        [Fact]
        public void NamedListsFindFirstMatchAndCreateMissingOnce()
        {
            var flags = new NamedFlagList { new NamedFlag { Name = "a", Flag = true }, new NamedFlag { Name = "a", Flag = false } };
            // With duplicate names the first entry wins; names compare with case, so "A" is not
            // found, and an absent name's value is false.
            Assert.Same(flags[0], flags.FindByName("a"));
            Assert.True(flags.ValueByName("a"));
            Assert.Null(flags.FindByName("A"));
            Assert.False(flags.ValueByName("b"));
            // FindOrCreateByName adds "b" the first time only, bringing the count to 3.
            var b = flags.FindOrCreateByName("b");
            Assert.Same(b, flags.FindOrCreateByName("b"));
            Assert.Equal(3, flags.Count);

            var named = new NamedGenericList<int> { new NamedGenericFlag<int> { Name = "x", Flag = 7 }, new NamedGenericFlag<int> { Name = "x", Flag = 8 } };
            Assert.Equal(7, named.ValueByName("x"));
            Assert.Same(named[0], named.FindByName("x"));
            // An absent name's value is the type's default, 0 for int.
            Assert.Equal(0, named.ValueByName("y"));
            var y = named.FindOrCreateByName("y");
            y.Flag = 3;
            Assert.Equal(3, named.ValueByName("y"));
            Assert.Same(y, named.FindOrCreateByName("y"));
            Assert.Equal(3, named.Count);
        }

        [Fact]
        public void DictionaryExtensionsGetOrDefaultAndInsertNewOnce()
        {
            var dic = new Dictionary<string, List<int>>();
            // GetOrDefault returns null for an absent key without adding it; GetOrInsertNew adds a
            // new list once and returns that same list on later calls.
            Assert.Null(dic.GetOrDefault("k"));
            Assert.Empty(dic);
            var created = dic.GetOrInsertNew("k");
            created.Add(1);
            Assert.Same(created, dic.GetOrInsertNew("k"));
            Assert.Same(created, dic.GetOrDefault("k"));
            Assert.Single(dic);
        }
    }
}
