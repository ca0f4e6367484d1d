/*
 * Base for peak-data writers: Write(TextWriter) emits the subclass's header, spectra and footer in
 * that order, and the Stream and StringBuilder overloads wrap their targets in a TextWriter and
 * delegate to it.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Text;
namespace Talrelor.Uep.MSDataAccess.MZML
{
	[DataContract]
	internal abstract class AbstractData
	{
        private Spectra spectra;

		[DataMember]
		public Spectra Spectra
		{
			get
			{
				return this.spectra;
			}
			set
			{
                this.spectra = value;
			}
		}

        protected AbstractData(Spectra spectra)
		{
			this.Spectra = spectra;
		}

        protected AbstractData()
        {

        }
		public string ToXml()
		{
			return XmlAccessor.SerializeDataContract<AbstractData>(this);
		}


        /// <summary>
        /// Write out the peak data in format from child class. 
        /// </summary>
        /// <param name="outStream">Stream object to be write to.</param>
        /// <returns>true if write is successful otherwise false</returns>
		public virtual bool Write(TextWriter outStream)
		{
			if (outStream == null)
			{
				throw new System.ArgumentNullException("outStream");
			}

			// Header, spectra and footer must be written in this order, since the output is one
			// sequential text.
			this.WriteHeader(outStream);
			this.WriteSpectra(outStream);
			this.WriteFooter(outStream);

			return true;
		}

		protected abstract void WriteProductIonSpectra(TextWriter outStream, Spectrum productIonSpectra);

		protected abstract void WriteFooter(TextWriter outStream);

		protected abstract void WriteHeader(TextWriter outStream);

		protected abstract void WritePrecursorIonPeak(TextWriter outStream, Peak peak);

		protected abstract void WriteSpectra(TextWriter outStream);


		public bool Write(Stream s)
		{
			bool response;
			StreamWriter streamWriter = new StreamWriter(s);
			response = this.Write(streamWriter);
			// StreamWriter buffers its output, so it is flushed to push the text into s; it is not
			// disposed, which leaves s open for the caller.
			streamWriter.Flush();
			return response;
		}

		public bool Write(StringBuilder builder)
		{
			TextWriter outStream = new StringWriter();
			bool response = this.Write(outStream);
			// Append(object) calls the StringWriter's ToString, which returns all text written so
			// far.
			builder.Append(outStream);
			outStream.Close();
			return response;
		}
	}
}
