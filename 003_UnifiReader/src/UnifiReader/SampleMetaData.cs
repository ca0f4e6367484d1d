/*
 * Immutable title and value pair exposed as sample metadata; both strings are stored unchanged,
 * null included.
 */
using Nonlinear.RawDataReader.Interfaces;

namespace UnifiReader
{
    public class SampleMetaData : ISampleMetaData
    {
        private readonly string title;
        private readonly string value;

        public SampleMetaData(string title, string value)
        {
            this.title = title;
            this.value = value;
        }

        public string Title => title;

        public string Value => value;
    }
}
