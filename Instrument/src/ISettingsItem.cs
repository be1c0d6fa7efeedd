namespace Instrument
{
    /// <summary>
    /// An entry of an instrument's menu tree: a submenu or a soft key, each shown by its label.
    /// </summary>
    public interface ISettingsItem
    {
        string Label { get; set; }
    }
}
