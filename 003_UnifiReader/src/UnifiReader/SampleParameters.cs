/*
 * Packs a sample's name-with-replicate string and its Guid into a byte array and back. Serialize
 * writes an int 1, then the length-prefixed string, then the Guid's 16 bytes, and the byte[]
 * constructor reads them back in that same order.
 */
using System;
using System.IO;

namespace UnifiReader
{
	public class SampleParameters
	{
		private readonly string sampleNameWithReplicateNumber;
		private readonly Guid sampleId;

		public SampleParameters(string sampleNameWithReplicateNumber, Guid sampleId)
		{
			this.sampleNameWithReplicateNumber = sampleNameWithReplicateNumber;
			this.sampleId = sampleId;
		}

		public SampleParameters(byte[] parameters)
		{
			using (var memoryStream = new MemoryStream(parameters))
			{
				using (var tr = new BinaryReader(memoryStream))
				{
					// Discards the leading int that Serialize writes as 1. Its value is not
					// checked, so any number is accepted here.
					tr.ReadInt32();
					sampleNameWithReplicateNumber = tr.ReadString();
					sampleId = new Guid(tr.ReadBytes(16));
				}
			}
		}

		public string SampleNameWithReplicateNumber
		{
			get { return sampleNameWithReplicateNumber; }
		}

		public Guid SampleId
		{
			get { return sampleId; }
		}

		public byte[] Serialize()
		{
			using (var memoryStream = new MemoryStream())
			{
				using (var tw = new BinaryWriter(memoryStream))
				{
					tw.Write(1);
					tw.Write(sampleNameWithReplicateNumber);
					tw.Write(sampleId.ToByteArray());
					tw.Flush();
					return memoryStream.ToArray();
				}
			}
		}
	}
}
