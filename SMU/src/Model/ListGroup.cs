/*
 * Collects source point lists, names each as a LIST file, and renders them either as CSV files or
 * as instrument commands. AddList returns an existing entry's name when the values match exactly;
 * otherwise it appends a new entry. WriteToCSV and ReadFromCSV share one layout: a folder named
 * after the mode file, beside it, with one file per list. Both writers format through BuildCSVText
 * with invariant culture, so output does not depend on locale.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

using SMU.Model.Sequence;

namespace SMU.Model
{
    public class ListGroup
    {
        private bool sequence;
        private List<SMU.Model.Sequence.LIST> items;

        public ListGroup(bool sequence)
        {
            Sequence = sequence;
            Items = new List<SMU.Model.Sequence.LIST>();
        }
        public int Count
        {
            get
            {
                return items.Count;
            }
        }
        public bool Sequence
        {
            get
            {
                return sequence;
            }
            set
            {
                sequence = value;
            }
        }
        public List<SMU.Model.Sequence.LIST> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
            }
        }
        /// <summary>
        /// Narrows each point's Level to float before delegating, so lists built from UI points and
        /// lists from raw arrays are compared by the same float values in the duplicate check.
        /// </summary>
        public string AddList(ObservableCollection<ListPoint> points)
        {
            float[] conv = new float[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                conv[i] = (float)points[i].Level;
            }
            return AddList(conv);
        }
        /// <summary>
        /// Returns the name the caller should reference. An identical list already held is reused,
        /// so adding {1, 2} twice yields one entry and the same name both times. Equality is
        /// checked by length, then by exact element-wise float comparison.
        /// </summary>
        public string AddList(float[] points)
        {
            foreach (SMU.Model.Sequence.LIST list in Items)
            {
                if (list.values.Length == points.Length)
                {
                    if ((list.values).SequenceEqual(points))
                    {
                        return list.name;
                    }
                }
            }
            SMU.Model.Sequence.LIST newList = new SMU.Model.Sequence.LIST();
            if (Sequence == true)
            {
                // Numbers follow the count. With two lists held, the next new list becomes number
                // 3 and LIST3.CSV.
                int temp = Items.Count + 1;
                newList.number = temp;
                newList.name = string.Format("LIST{0}.CSV", temp);
            }
            else
            {
                // Outside sequence mode every new list gets number 0 and the name LIST0.CSV.
                newList.number = 0;
                newList.name = "LIST0.CSV";
            }
            newList.values = points;
            Items.Add(newList);
            return newList.name;
        }
        /// <summary>
        /// Writes nothing, and creates no folder, when there are no lists. For a mode file run.xml
        /// the lists go into a folder named run in the same directory, one file per list name.
        /// Existing files with the same name are replaced.
        /// </summary>
        public void WriteToCSV(string modeFilename)
        {
            string dir = Path.GetDirectoryName(modeFilename);
            string filename = Path.GetFileNameWithoutExtension(modeFilename);
            if (Items.Count > 0)
            {
                string uploadLocation = Path.Combine(dir, filename);
                if(!Directory.Exists(uploadLocation))
                {
                    Directory.CreateDirectory(uploadLocation);
                }
                foreach (SMU.Model.Sequence.LIST list in Items)
                {
                    string filepath = Path.Combine(uploadLocation, list.name);
                    // Each value goes on its own line followed by a comma, including the last
                    // value. ReadFromCSV discards the empty pieces this leaves.
                    string text = BuildCSVText("", list.values, 0, ",\r\n", true);
                    File.WriteAllText(filepath, text);
                }
            }
        }
        /// <summary>
        /// Reads back the lists WriteToCSV wrote beside a mode or sequence file. The slot number
        /// comes from the file name (LIST3.CSV is slot 3); with no folder the result is empty.
        /// </summary>
        public static List<SMU.Model.Sequence.LIST> ReadFromCSV(string modeFilename)
        {
            List<SMU.Model.Sequence.LIST> lists = new List<SMU.Model.Sequence.LIST>();
            string uploadLocation = Path.Combine(Path.GetDirectoryName(modeFilename), Path.GetFileNameWithoutExtension(modeFilename));
            if (Directory.Exists(uploadLocation))
            {
                foreach (string filepath in Directory.GetFiles(uploadLocation, "LIST*.CSV"))
                {
                    string name = Path.GetFileName(filepath);
                    // A name whose suffix is not an integer leaves number at 0 rather than
                    // failing.
                    int.TryParse(Path.GetFileNameWithoutExtension(name).Substring("LIST".Length), out int number);
                    string[] fields = File.ReadAllText(filepath).Split(new char[] { ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    // Parsing with invariant culture matches the writer's formatting. A field that
                    // is not a number makes float.Parse throw and aborts the whole read.
                    float[] values = fields.Select(f => float.Parse(f, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
                    lists.Add(new SMU.Model.Sequence.LIST() { name = name, number = number, values = values });
                }
            }
            return lists;
        }
        /// <summary>
        /// Builds one line that overwrites a named list in instrument memory. For LIST2.CSV holding
        /// three values, the text is the command, a space, LIST2.CSV,3, then the three formatted
        /// values separated by commas, ending in a newline.
        /// </summary>
        public string BuildASCIICommand(SMU.Model.Sequence.LIST item)
        {
            string command = "MEMory:DATA:LIST:OVERwrite";
            string header = string.Format("{0} {1},{2},", command, item.name, item.values.Length);
            return BuildCSVText(header, item.values, 0, ",", false);
        }
        private string BuildCSVText(string command, float[] points, int position, string delimiter, bool file)
        {
            StringBuilder message = new StringBuilder(command.Length + (15 + delimiter.Length) * points.Length);   // 15    is   number of characters in   0000.00000e+00  (+3) plus delimiter   assume a comma delimiter is 1   
            message.Append(command);
            // File text puts the delimiter after every value. Command text puts it only between
            // values and closes with a newline.
            if(file==true)
            {
                foreach (float f in points)
                {
                    message.Append(string.Format(CultureInfo.InvariantCulture, "{0:0000.00000e+00}{1}", f, delimiter));
                }
            }
            else
            {
                bool first = true;
                foreach (float f in points)
                {
                    if(first==true)
                    {
                        first = false;
                        message.Append(string.Format(CultureInfo.InvariantCulture, "{0:0000.00000e+00}", f));
                    }
                    else
                    {
                        message.Append(string.Format(CultureInfo.InvariantCulture, "{1}{0:0000.00000e+00}", f, delimiter));
                    }
                }
                message.Append("\n");
            }
            return message.ToString();
        }
    }
}
