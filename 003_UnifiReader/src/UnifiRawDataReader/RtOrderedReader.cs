/*
 * Merges the scans of several channels of one result into a single stream ordered by retention
 * time. The constructor chooses the channels, opens one accurate-mass reader per channel and
 * records an entry for each scan's retention time. The first GetNext call sorts those entries, and
 * each call then returns the next channel, reader, scan index and retention time. SetMass reads
 * the current entry, so it needs a GetNext that returned true first; Dispose releases every opened
 * reader.
 */
namespace UnifiRawDataReader
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Talrelor.MSDataAccess;
  using Talrelor.Uep;

  internal sealed class RTOrderedReader : IDisposable
  {
    private readonly IReader dataAccess;

    private readonly Dictionary<IChannel, IAccurateMassChannelReader> accurateMassReaders =
      new Dictionary<IChannel, IAccurateMassChannelReader>();

    private readonly List<RtEntry> rtSortedReaders = new List<RtEntry>();

    /// <summary>
    /// -1 means iteration has not started, which is also the sign that the entries are not yet
    /// sorted.
    /// </summary>
    private int currentPos = -1;

    public RTOrderedReader(IReader dataAccess, IResult result)
    {
      this.dataAccess = dataAccess;

      // IMS results take IMS channels plus MS/MS channels; other results take every MS channel.
      if (result.IsIMS())
      {
        var validIms = result.Channels.Where(c => c.IsIMSData() || (c.IsMSData() && c.IsMSMS()));
        foreach (var channel in validIms)
        {
          this.AddChannel(channel);
        }
      }
      else
      {
        var nonIms = result.Channels.Where(c => c.IsMSData());
        foreach (var channel in nonIms)
        {
          this.AddChannel(channel);
        }
      }
    }

    public IDictionary<IChannel, IAccurateMassChannelReader> AccurateMassReaders
    {
      get
      {
        return accurateMassReaders;
      }
    }

    public bool GetNext(out IChannel channel, out IAccurateMassChannelReader reader, out int scan, out double rt)
    {
      if (currentPos == -1)
      {
        // Lazy loading and sorting rather than during construction since this method will be called
        // eventually anyway, and we may as well put all the work in the same place
        this.Sort();
      }

      // Advance before the bounds check: the first call moves from -1 to 0.
      this.currentPos++;
      if (currentPos < rtSortedReaders.Count)
      {
        channel = rtSortedReaders[this.currentPos].Channel;
        reader = accurateMassReaders[channel];
        scan = rtSortedReaders[this.currentPos].ScanIndex;
        rt = rtSortedReaders[this.currentPos].Rt;
        return true;
      }

      // Once the entries run out, the out values are null, -1 and 0, and later calls keep
      // returning false.
      channel = null;
      reader = null;
      scan = -1;
      rt = 0;
      return false;
    }

    public int CurrentIdx
    {
      get
      {
        return this.currentPos;
      }
    }

    public double SetMass
    {
      get
      {
        return this.GetSetMass();
      }
    }

    public int TotalScans
    {
      get
      {
        return this.rtSortedReaders.Count;
      }
    }

    public void Dispose()
    {
      foreach (var key in accurateMassReaders.Keys)
      {
        accurateMassReaders[key].Dispose();
      }
    }

    private double GetSetMass()
    {
      var channel = rtSortedReaders[this.CurrentIdx].Channel;
      // Only MS/MS channels have set masses; any other channel, or an empty set-mass array, gives
      // NaN.
      if (channel.IsMSMS())
      {
        var setMasses = accurateMassReaders[channel].GetSetMasses();
        if (setMasses != null && setMasses.Length > 0)
        {
          return setMasses[rtSortedReaders[this.CurrentIdx].ScanIndex];
        }
      }

      return double.NaN;
    }

    private void AddChannel(IChannel c)
    {
      // A channel already added is skipped, so its scans are never listed twice.
      if (!accurateMassReaders.ContainsKey(c))
      {
        accurateMassReaders.Add(c, dataAccess.CreateAccurateMassChannelReader(c));
        var rts = accurateMassReaders[c].GetRTs();
        for (int i = 0; i < rts.Length; i++)
        {
          // ScanIndex is the position within that channel's own retention-time array, and
          // GetSetMass uses it to index the set masses.
          rtSortedReaders.Add(new RtEntry { Rt = rts[i], Channel = c, ScanIndex = i });
        }
      }
    }

    private void Sort()
    {
      // List.Sort is not stable, so entries from different channels with equal retention times may
      // come back in any order.
      this.rtSortedReaders.Sort((x, y) => x.Rt.CompareTo(y.Rt));
    }

    private class RtEntry
    {
      public double Rt { get; set; }

      public IChannel Channel { get; set; }

      public int ScanIndex { get; set; }
    }
  }
}
