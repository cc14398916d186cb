// Example host: does the caller's part of PluginUtil on a folder of plug-in DLLs.
using System;
using BytewiseSetting;
using PluginUtil;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = new BytewiseSettingsTemplateImp();
            // A folder and a text are required, and every later argument must be NAME=VALUE with a
            // non-empty name. The check eq > 0 rejects both a missing '=' and a leading one, and
            // the loop stops at the first bad argument.
            bool usable = args.Length >= 2;
            for(int i = 2; usable && i < args.Length; ++i){
                int eq = args[i].IndexOf('=');
                usable = eq > 0;
                // Only the first '=' splits, so "greeting=a=b" stores "a=b", and a repeated name
                // overwrites the earlier value.
                if(usable){ settings.SetString(args[i].Substring(0, eq), args[i].Substring(eq + 1)); }
            }
            if(!usable){
                Console.Error.WriteLine("Usage: Host.exe PLUGIN_FOLDER TEXT [NAME=VALUE ...]");
                return 2;
            }
            string folder = args[0], text = args[1];

            Print<IGeo360FactoryPlugin<Func<string, string>>>(folder);
            Print<IGeo360FactoryPluginCreator<Func<string, string>>>(folder);

            // The identity lambda is the innermost default factory that the plug-ins wrap.
            var composed = Geo360LoadFactoryPlugin.ComposeFactory<Func<string, string>>(s => s, settings, folder);
            Console.WriteLine("Composed: " + composed(text));

            // Sorted by file name, then type name.
            var listed = Geo360LoadFactoryPlugin.FactoryList<Func<string, string>>(settings, folder, (x, y) => {
                int c = string.CompareOrdinal(x.Item2, y.Item2);
                // Ties on Item2 fall back to the type's full name, so the order stays fixed.
                return c != 0 ? c : string.CompareOrdinal(x.Item1.FullName, y.Item1.FullName);
            });
            // FactoryList can return null, as it does when no creator is found, so it is checked
            // before the loop.
            if(listed == null){ Console.WriteLine("Listed: none"); }
            else{
                foreach(var fac in listed){ Console.WriteLine("Listed: " + fac(text)); }
            }
            return 0;
        }

        private static void Print<T>(string folder)
        {
            foreach(var plugin in GenericPluginLoader.LoadPlugins<T>(folder)){
                Console.WriteLine("Found " + plugin.Item1.FullName + " in " + plugin.Item2);
            }
        }
    }
}
