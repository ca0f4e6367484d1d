/*
 * Plain holder for a stream's own Guid, a second Guid in ItemId and a string Digest, all as
 * unchecked get/set properties.
 */
using System;

namespace Talrelor.Uep.MSDataAccess
{
    internal class UepStreamExportItem
    {
        private string digest;

        public string Digest
        {
            get { return digest; }
            set { digest = value; }
        }

        private Guid id;

        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        private Guid itemId;

        public Guid ItemId
        {
            get { return itemId; }
            set { itemId = value; }
        }
    }
}
