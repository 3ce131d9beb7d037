/*
 * Hands a list of SignedFile objects to event handlers.
 */
using System;
using System.Collections.Generic;


namespace Licensing
{
    public class ItemsEventArgs : EventArgs
    {
        #region Member Variables
        private readonly List<SignedFile> items = null;
        #endregion

        #region Public Properties

        public List<SignedFile> Items { get { return items; } }

        #endregion

        #region Constructors
        public ItemsEventArgs(List<SignedFile> pItems)
        {
            // Stores the caller's list itself, not a copy, so later changes to that list show
            // through Items.
            items = pItems;
        }
#endregion

    }
}
