// Stand-in for the maker's BytewiseSetting library, which cannot be had here: only the members
// PluginUtil and its callers use.
using System.Collections.Generic;

namespace BytewiseSetting
{
    public abstract class BytewiseSettings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void SetString(string name, string value)
        {
            values[name] = value;
        }

        // The stored value, empty_value where it is empty, default_value where none is stored
        // (kept when store_default is set).
        public string GetString(string name, string default_value, string empty_value, bool store_default)
        {
            string value;
            if(!values.TryGetValue(name, out value)){
                if(store_default){ values[name] = default_value; }
                return default_value;
            }
            return string.IsNullOrEmpty(value) ? empty_value : value;
        }
    }

    public class BytewiseSettingsTemplateImp : BytewiseSettings
    {
    }
}
