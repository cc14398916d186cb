using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BytewiseSetting;
using System.IO;
using Logger;

namespace PluginUtil
{
    public static class Geo360LoadFactoryPlugin
    {

        // load the plugins into a factory of a given type
        //  default_factory - the factory to run in the case of any issue
        //  settings - assuming they are desired, these settings are handed into ComposeFactory >ComposeFactory (run it is guarenteed to be callable)
        //  path - path to the plugins
        public static Factory ComposeFactory<Factory>(Factory default_factory,BytewiseSettingsTemplateImp settings, string path) where Factory : class{
            var plugins = GenericPluginLoader.LoadPlugins<IGeo360FactoryPlugin<Factory>>(path);
            if(plugins == null){ return null; }

            var fw_order = plugins.Select(x => {
                string filename = x.Item2;

                // Instantiating every plugin here; a failing constructor or GetOrder hands back the
                // default factory below.
                var inst = x.Item3();
                return Tuple.Create(inst.GetOrder(), filename, inst);
            });

            // OrderBy is stable, so plugins with equal order keep their load order, which follows
            // the file listing.
            try{ fw_order = fw_order.OrderBy(x => x.Item1).ToList(); }
            catch(Exception){ return default_factory; }

            int num_plugins = fw_order.Count();
            // With no plugins the default is handed back untouched, so callers always get a
            // factory back.
            if(num_plugins == 0){ return default_factory; }
            foreach(var x in fw_order)
            {
                // Each plugin wraps the result of the previous one, so the lowest order value is
                // applied first and ends up innermost.
                default_factory = x.Item3.GetFactory(default_factory,settings);
            }
            return default_factory;
        }

        // load the factories into a list
        //  settings - assuming they are desired, these settings are handed into ComposeFactory >ComposeFactory (run it is guarenteed to be callable)
        //  path - path to the plugins
        //  sorter - arrangement coompariter in relationship to the plugins. Leave as null to disable it. ( x < 0 -> x before y, x == 0 -> x == y ,x > 0 -> x after y)
        public static Factory[] FactoryList<Factory>(BytewiseSettingsTemplateImp settings, string path, Func<Tuple<Type,string>, Tuple<Type, string>, int> sorter){
            var plugin_creators = GenericPluginLoader.LoadPlugins<IGeo360FactoryPluginCreator<Factory>>(path);
            if(plugin_creators == null){ return null; }
            var plugins = plugin_creators.Select(x=> {return new Tuple<Type,string,IGeo360FactoryPluginCreator<Factory>>(x.Item1,x.Item2,x.Item3());}).ToList();
            // sort plugins
            if(sorter != null){
                // List.Sort is not stable, so entries the sorter calls equal may come out in any
                // order.
                plugins.Sort(delegate(Tuple<Type,string,IGeo360FactoryPluginCreator<Factory>> x1, Tuple<Type, string, IGeo360FactoryPluginCreator<Factory>> x2){
                    return sorter(new Tuple<Type, string>(x1.Item1,x1.Item2), new Tuple<Type, string>(x2.Item1,x2.Item2));
                });
            }
            // An empty result is null, not an empty array, and this only happens after plugins
            // were created.
            if(plugins.Count == 0){ return null; }
            List<Factory> rtn = new List<Factory>();
            for(int i = 0; i < plugins.Count; ++i){
                Logger.Log.LogDebug("Loading "+plugins[i].Item2+" ...");
                rtn.Add(plugins[i].Item3.CreatePlugin(settings));
                Logger.Log.LogDebug("Loaded successfully.");
            }
            return rtn.ToArray();
        }
    }

    public static class Util{
        /// <summary>
        /// Suggested GetOrder values; lower values are wrapped first by ComposeFactory.
        /// </summary>
        public const int FIRST = 0;
        public const int DEFAULT = 1;
        public const int LOGGING = 5;
        public const int CUSTOM = 10;
        public const int LAST = 100;
        public static string GetSettingOrDefault(BytewiseSettings m_settings, string setting, string default_value = "")
        {
            return m_settings.GetString(setting,default_value,default_value,true);
        }
    }

    public interface IGeo360FactoryPluginCreator<Factory>{
        Factory CreatePlugin(BytewiseSettingsTemplateImp settings);
    }

    public interface IGeo360FactoryPlugin<Factory>
    {
        Factory GetFactory(Factory fac, BytewiseSettingsTemplateImp settings);
        int GetOrder();
    }
}
