/*
 * Builds an instrument menu tree from pasted lines of the form Label>Label>...|xml. The path part
 * selects or creates nested SubMenu nodes under a fresh GenericInstrument. The xml part is
 * deserialized into a SoftKey and added to that node's OtherSettings. The result is shown in the
 * output box and saved to a file.
 */
using Instrument;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using SMU.Model;
using Utility;
using System.Collections.Generic;

namespace SMU.View
{
    /// <summary>
    /// XMLBuilder.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class XMLBuilder : Window
    {
        public XMLBuilder()
        {
            InitializeComponent();
        }

        private void btnRun_Click(object sender, RoutedEventArgs e)
        {
            GenericInstrument instrument = new GenericInstrument();
            // Lines are split on '\n' only, and a trailing '\r' is trimmed just for the blank-line
            // test, so CRLF text still skips empty lines.
            var dataLines = tbDataIn.Text.Split("\n");
            foreach (var line in dataLines)
            {
                if (line.TrimEnd('\r') != "")
                {
                    // Every non-blank line needs a '|', or reading dataPair[1] throws; any text
                    // after a second '|' is dropped.
                    var dataPair = line.Split("|");
                    var path = dataPair[0].Split(">").ToList();
                    var xml = dataPair[1];
                    bool Exist = false;
                    // Because of the break, only the first top-level menu whose label equals
                    // path[0] is used.
                    foreach (SubMenu subMenu in instrument.Menu)
                    {
                        if (subMenu.Label == path[0])
                        {
                            Exist = true;
                            if (path.Count == 1 && path[0] == subMenu.Label)
                            {
                                subMenu.OtherSettings.Add(LoadSoftKeyFromXML(xml));
                            }
                            else
                            {
                                // The top label is dropped, and FindSubMenu consumes the rest of
                                // path through ref, creating any missing levels.
                                path.RemoveAt(0);
                                var findSubMenu = FindSubMenu(subMenu, ref path);
                                findSubMenu.OtherSettings.Add(LoadSoftKeyFromXML(xml));
                            }
                            break;
                        }
                    }
                    if(Exist == false)
                    {
                        var subMenu = new SubMenu() { Label = path[0] };
                        instrument.Menu.Add(subMenu);
                        if (path.Count == 1 && path[0] == subMenu.Label)
                        {
                            subMenu.OtherSettings.Add(LoadSoftKeyFromXML(xml));
                        }
                        else
                        {
                            path.RemoveAt(0);
                            var findSubMenu = FindSubMenu(subMenu, ref path);
                            findSubMenu.OtherSettings.Add(LoadSoftKeyFromXML(xml));
                        }
                    }
                }
            }
            tbDataOut.Text = Model.Helpers.SerializeObject(instrument);
            // This is a relative path, so the file is written to the process's current working
            // directory.
            FileControl.SaveDataXml(@".\MySMUIni.tbx", instrument);
        }
        /// <summary>
        /// Each recursive call removes path[0] and descends into the first child with that label,
        /// or appends a new child if none matches. For Main with no children and path [Source,
        /// Shape], it creates Source under Main, then Shape under Source, and returns Shape.
        /// </summary>
        private SubMenu FindSubMenu(SubMenu menu, ref List<string> path)
        {
            if (path.Count == 0)
            {
                return menu;
            }
            else
            {
                var p = path[0];
                path.RemoveAt(0);
                if(menu.Menu.Count > 0)
                {
                    foreach (SubMenu subMenu in menu.Menu)
                    {
                        if(subMenu.Label == p)
                        {
                            return FindSubMenu(subMenu, ref path);
                        }
                    }
                }
                var mm = new SubMenu() { Label = p };
                menu.Menu.Add(mm);
                if (path.Count == 0)
                {
                    return mm;
                }
                else
                {
                    return FindSubMenu(mm, ref path);
                }
            }
        }
        /// <summary>
        /// Malformed xml, or a root element that XmlSerializer does not map to SoftKey, makes
        /// Deserialize throw InvalidOperationException.
        /// </summary>
        private SoftKey LoadSoftKeyFromXML(string xmlString)
        {
            XmlSerializer xs = new XmlSerializer(typeof(SoftKey));
            SoftKey soft;

            using (TextReader reader = new StringReader(xmlString))
            {
                soft = (SoftKey)xs.Deserialize(reader);
            }
            return soft;
        }
    }
}
