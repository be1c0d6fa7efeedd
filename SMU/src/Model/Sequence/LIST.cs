using System.Globalization;
using System.Text;

namespace SMU.Model.Sequence
{
    /// <summary>
    /// One list of source levels, stored on the instrument and beside a saved file as
    /// LIST&lt;number&gt;.CSV (see ListGroup).
    /// </summary>
    public struct LIST
    {
        public string name;
        /// <summary>
        /// Memory slot of the list: 0 for a plain setup, 1 upwards in a sequence.
        /// </summary>
        public int number;
        public float[] values;

        /// <summary>
        /// The list file as the instrument stores it: one value per line in the invariant
        /// 0000.00000e+00 form, each followed by a comma, the same text ListGroup.WriteToCSV writes.
        /// </summary>
        public byte[] GetBytes()
        {
            StringBuilder text = new StringBuilder(values.Length * 17);
            foreach (float value in values)
            {
                text.Append(string.Format(CultureInfo.InvariantCulture, "{0:0000.00000e+00},\r\n", value));
            }
            return Encoding.ASCII.GetBytes(text.ToString());
        }
    }
}
