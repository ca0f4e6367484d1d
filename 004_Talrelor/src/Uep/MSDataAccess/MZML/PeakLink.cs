using System.Collections.ObjectModel;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Object for stored linked peak in a spectrum
    /// </summary>
    public class PeakLink
    {
		/// <summary>
		/// Low Energy spectrum peak id
		/// </summary>
		private int leID = -1;
		/// <summary>
		/// High energy spectrum peak id
		/// </summary>
		private Collection<int> heIDs = new Collection<int>();

        /// <summary>
        /// Starts with an empty high-energy id list that the caller can fill through getHEIDs.
        /// </summary>
        public PeakLink(int leID)
        {
            this.leID = leID;
        }
        public PeakLink(int leID, Collection<int> heIDs)
        {
            this.leID = leID;
            // The caller's collection is stored as given, so later changes by the caller show up
            // here, and passing null leaves getHEIDs returning null.
            this.heIDs = heIDs;
        }

        /// <summary>
        /// The live collection is returned, so adding to it changes this link.
        /// </summary>
        public Collection<int> getHEIDs()
        {
            return this.heIDs;
        }

        public int getLEID()
        {
            return this.leID;
        }
    }
}
