using System.Collections.ObjectModel;

namespace VelriRel
{
    /// <summary>
    /// One section of an ini file: its name and its key/value lines in file order.
    /// </summary>
    public class IniSection
    {
        public string SectionName { get; set; } = string.Empty;
        public ObservableCollection<Setting> Settings { get; set; } = new ObservableCollection<Setting>();
    }

    public class Setting
    {
        public Setting(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }
}
