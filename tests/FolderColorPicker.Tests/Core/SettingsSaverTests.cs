/*
 * PrioritySettingsSaver tries its ChildSavers in order and uses the first one that succeeds. A
 * loaded object or a true save result counts as success. The MemorizationType setting decides
 * whether the index of the saver that succeeded is remembered for loads, for saves, for each side
 * separately or for both together. A remembered saver is tried first, and if it fails a full scan
 * from the first child follows. The tests put a failing child before a working one and count every
 * call to trace the route taken.
 */
using System;
using Common.Core.Serialization;
using Xunit;
using Memo = Common.Core.Serialization.PrioritySettingsSaver.MemorizationType;

namespace FolderColorPicker.Tests.Core
{
    public class SettingsSaverTests
    {
        /// <summary>
        /// Returns itself on load so a test can see which child answered. A null load or a false
        /// save marks failure.
        /// </summary>
        class CountingSaver : SettingsSaverBase
        {
            public bool CanLoad, CanSave;
            public int Loads, Saves;
            public override object LoadSettings(Type settingsType, string path = null) { Loads++; return CanLoad ? this : null; }
            public override bool SaveSettings(object settingsObject, string path = null) { Saves++; return CanSave; }
        }

        /// <summary>
        /// The failing child comes first, so every full scan costs it one call, and its counters
        /// show whether a scan happened.
        /// </summary>
        static PrioritySettingsSaver Make(Memo memo, out CountingSaver failing, out CountingSaver working)
        {
            failing = new CountingSaver();
            working = new CountingSaver { CanLoad = true, CanSave = true };
            var saver = new PrioritySettingsSaver { SuccessfulSaverIndexMemorization = memo };
            saver.ChildSavers.Add(failing);
            saver.ChildSavers.Add(working);
            return saver;
        }

        [Fact]
        public void SameLoadAndSaveGoesStraightToTheSaverThatLoaded()
        {
            CountingSaver a, b;
            var saver = Make(Memo.SameLoadAndSave, out a, out b);
            Assert.Same(b, saver.LoadSettings(typeof(object)));
            Assert.Same(b, saver.LoadSettings(typeof(object)));
            Assert.True(saver.SaveSettings(new object()));
            // The first load scans a and then b, and b is remembered. The second load goes
            // straight to b. Because load and save share the remembered index, the save also goes
            // straight to b, which gives a: 1 load, 0 saves and b: 2 loads, 1 save.
            Assert.Equal(new[] { 1, 0, 2, 1 }, new[] { a.Loads, a.Saves, b.Loads, b.Saves });
        }

        /// <summary>
        /// With None, each of the two loads and two saves scans a then b, giving 2/2/2/2. OnlyLoad
        /// lets only the second load skip a. OnlySave lets only the second save skip a.
        /// DifferentLoadAndSave remembers each side, so only the first load and the first save
        /// touch a.
        /// </summary>
        [Theory]
        [InlineData(Memo.None, 2, 2)]
        [InlineData(Memo.OnlyLoad, 1, 2)]
        [InlineData(Memo.OnlySave, 2, 1)]
        [InlineData(Memo.DifferentLoadAndSave, 1, 1)]
        public void MemorizationDecidesWhichSideSkipsTheScan(Memo memo, int firstLoads, int firstSaves)
        {
            CountingSaver a, b;
            var saver = Make(memo, out a, out b);
            saver.LoadSettings(typeof(object));
            saver.LoadSettings(typeof(object));
            saver.SaveSettings(1);
            saver.SaveSettings(1);
            Assert.Equal(new[] { firstLoads, firstSaves, 2, 2 }, new[] { a.Loads, a.Saves, b.Loads, b.Saves });
        }

        [Fact]
        public void FailingRememberedSaverFallsBackToFullScan()
        {
            CountingSaver a, b;
            var saver = Make(Memo.DifferentLoadAndSave, out a, out b);
            saver.LoadSettings(typeof(object));
            // The first load remembered b. Now b fails to load and a succeeds, which forces the
            // fallback path.
            b.CanLoad = false;
            a.CanLoad = true;
            // The remembered b fails (b: 2), and the full scan stops at a (a: 2), which is then
            // remembered. The next load goes straight to a (a: 3).
            Assert.Same(a, saver.LoadSettings(typeof(object)));
            Assert.Same(a, saver.LoadSettings(typeof(object)));
            Assert.Equal(new[] { 3, 2 }, new[] { a.Loads, b.Loads });

            Assert.True(saver.SaveSettings(1));
            b.CanSave = false;
            // The remembered b fails, and the full scan fails on a and then on b, so the save
            // returns false.
            Assert.False(saver.SaveSettings(1));
            b.CanSave = true;
            // After a save where every child failed, this save scans from a again (a: 3) before b
            // succeeds (b: 4), so the failed pass left no saver remembered.
            Assert.True(saver.SaveSettings(1));
            Assert.Equal(new[] { 3, 4 }, new[] { a.Saves, b.Saves });
        }
    }
}
