// Example plug-ins; their factory type is Func<string, string>, text in, text out.
using System;
using BytewiseSetting;
using PluginUtil;

namespace Plugins
{
    // Innermost: puts the text in upper case.
    public class UpperPlugin : IGeo360FactoryPlugin<Func<string, string>>
    {
        public Func<string, string> GetFactory(Func<string, string> fac, BytewiseSettingsTemplateImp settings)
        {
            return text => fac(text).ToUpperInvariant();
        }

        public int GetOrder() { return Util.FIRST; }
    }

    // Wraps the inner result in the setting "greeting", "Hello" by default.
    public class GreetingPlugin : IGeo360FactoryPlugin<Func<string, string>>
    {
        public Func<string, string> GetFactory(Func<string, string> fac, BytewiseSettingsTemplateImp settings)
        {
            string greeting = Util.GetSettingOrDefault(settings, "greeting", "Hello");
            return text => greeting + ", " + fac(text) + "!";
        }

        public int GetOrder() { return Util.CUSTOM; }
    }

    // Makes a factory that puts the setting "prefix", "> " by default, before the text.
    public class PrefixCreator : IGeo360FactoryPluginCreator<Func<string, string>>
    {
        public Func<string, string> CreatePlugin(BytewiseSettingsTemplateImp settings)
        {
            string prefix = Util.GetSettingOrDefault(settings, "prefix", "> ");
            return text => prefix + text;
        }
    }
}
