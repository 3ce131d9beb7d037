/*
 * Defines settings savers that load and save settings objects, plus a composite that delegates to
 * an ordered list of child savers. SettingsSaverBase registers each new instance as the static
 * Current and uses itself as CurrentCryptor, whose Encrypt and Decrypt return the stream unchanged
 * unless overridden. PrioritySettingsSaver treats a null load or a false save as failure and tries
 * children in list order until one succeeds. It can remember the successful child's index and try
 * that child first next time.
 */
using System;
using System.IO;
using System.Collections.Generic;
namespace Common.Core.Serialization
{
    [Serializable]
    public abstract class SettingsSaverBase: ICryptor
    {
        private static SettingsSaverBase current;
        private bool secureSave;
        private ICryptor currentCryptor;

        public static SettingsSaverBase Current { get { return current; } set { current = value; } }
        public bool SecureSave { get { return secureSave; } set { secureSave = value; } }
        public ICryptor CurrentCryptor { get { return currentCryptor; } set { currentCryptor = value; } }

        public SettingsSaverBase()
        {
            // Runs in every subclass constructor, so Current ends up as whichever saver was
            // constructed last, child savers included.
            Current = this;
            currentCryptor = this;
        }

        public abstract object LoadSettings(Type settingsType, string path = null);
        public abstract bool SaveSettings(object settingsObject, string path = null);

        public virtual Stream Encrypt(Stream original) { return original; }
        public virtual Stream Decrypt(Stream original) { return original; }
    }
    public class PrioritySettingsSaver : SettingsSaverBase
    {
        /// <summary>
        /// Chooses which remembered index is used: OnlyLoad and OnlySave use just one,
        /// DifferentLoadAndSave keeps the two apart, SameLoadAndSave copies whichever was found
        /// last into both, and None always scans from the first child.
        /// </summary>
        public enum MemorizationType
        {
            None,
            OnlyLoad,
            OnlySave,
            DifferentLoadAndSave,
            SameLoadAndSave
        }

        private List<SettingsSaverBase> childSavers = new List<SettingsSaverBase>();
        private MemorizationType successfulSaverIndexMemorization;
        /// <summary>
        /// -1 means no child is remembered; the same holds for the save index.
        /// </summary>
        private int successfulLoadSaverIndex = -1;
        private int successfulSaveSaverIndex = -1;

        public virtual List<SettingsSaverBase> ChildSavers { get { return childSavers; } set { childSavers = value; } }
        public MemorizationType SuccessfulSaverIndexMemorization { get { return successfulSaverIndexMemorization; } set { successfulSaverIndexMemorization = value; } }
        
        protected int SuccessfulLoadSaverIndex { get { return successfulLoadSaverIndex; } set { successfulLoadSaverIndex = value; } }
        protected int SuccessfulSaveSaverIndex { get { return successfulSaveSaverIndex; } set { successfulSaveSaverIndex = value; } }

        public override object LoadSettings(Type settingsType, string path = null)
        {
            object result = null;

            int i;
            // The remembered child is tried first; if it returns null, the full scan below starts
            // again from index 0, so that child is asked twice.
            if (SuccessfulSaverIndexMemorization != MemorizationType.None && SuccessfulSaverIndexMemorization != MemorizationType.OnlySave && SuccessfulLoadSaverIndex >= 0)
            {
                i = SuccessfulLoadSaverIndex;
                result = ChildSavers[i].LoadSettings(settingsType, path);
            }
            if (result == null)
            {
                for (i = 0; result == null && i < ChildSavers.Count; i++)
                    result = ChildSavers[i].LoadSettings(settingsType, path);

                // The loop increment runs after the successful call, so the winner is i - 1: with
                // children A, B, C where A returns null and B an object, i stops at 2 and 1 is
                // stored. An empty list or all nulls stores -1.
                SuccessfulLoadSaverIndex = result == null ? -1 : i - 1;
                if (SuccessfulSaverIndexMemorization == MemorizationType.SameLoadAndSave)
                    SuccessfulSaveSaverIndex = SuccessfulLoadSaverIndex;
            }

            return result;
        }
        public override bool SaveSettings(object settingsObject, string path = null)
        {
            bool result = false;

            int i;
            if (SuccessfulSaverIndexMemorization != MemorizationType.None && SuccessfulSaverIndexMemorization != MemorizationType.OnlyLoad && SuccessfulSaveSaverIndex >= 0)
            {
                i = SuccessfulSaveSaverIndex;
                result = ChildSavers[i].SaveSettings(settingsObject, path);
            }
            if (!result)
            {
                for (i = 0; !result && i < ChildSavers.Count; i++)
                    result = ChildSavers[i].SaveSettings(settingsObject, path);

                // Same i - 1 rule as in LoadSettings; when every child returns false, the
                // remembered index is cleared to -1.
                SuccessfulSaveSaverIndex = result ? i - 1 : -1;
                if (SuccessfulSaverIndexMemorization == MemorizationType.SameLoadAndSave)
                    SuccessfulLoadSaverIndex = SuccessfulSaveSaverIndex;
            }

            return result;
        }
    }
}
