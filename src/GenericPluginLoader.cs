using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PluginUtil{

    // abstract static class equivalent.
    public static class GenericPluginLoader
    {

        private static Func<T> CreateFunction<T>(Type t)
        {
            // Construction is deferred: nothing is instantiated until the returned delegate is
            // invoked, and each call makes a new instance.
            return delegate()
            {
                try
                {
                    // Needs a public parameterless constructor; the type was already checked to be
                    // assignable to T, so the cast only fails if construction fails.
                    return (T)Activator.CreateInstance(t);
                }
                catch (Exception)
                {
                    Logger.Log.LogDebug("Error creating type " + t.ToString());
                    throw;
                }
            };
        }

        /// <summary>
        /// Loads plugins of type T from path. First item is the plugin type, second is the file name of the library providing it, third is the constructor.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <returns></returns>
        public static List<Tuple<Type,string,Func<T>>> LoadPlugins<T>(string path)
        {
            string[] dllFileNames;
            if(Directory.Exists(path)){
                dllFileNames = Directory.GetFiles(path, "*.dll");
            }
            else{
                // A missing folder is created so later runs find it, and this run yields an empty
                // list rather than null.
                Directory.CreateDirectory(path);
                return new List<Tuple<Type,string,Func<T>>>();
            }

            // load the assemblies
            var assemblies = new List<Tuple<Assembly, string>>(dllFileNames.Length);
            foreach(string dllFilePath in dllFileNames){
                try{
                    AssemblyName an = AssemblyName.GetAssemblyName(dllFilePath);
                    // Loading by name rather than by path, so resolution follows the load context;
                    // a file that is not a managed assembly throws and is skipped.
                    Assembly assembly = Assembly.Load(an);
                    assemblies.Add(new Tuple<Assembly,string>(assembly, Path.GetFileName(dllFilePath)));
                }
                catch{ Logger.Log.LogDebug("Problem loading "+dllFilePath); }
            }

            // find the actual implementations
            Type objType = typeof(T);
            var pluginTypes = new List<Tuple<Type,string>>();
            foreach (var asm in assemblies)
            {
                try{
                    if(asm.Item1 != null){
                        // GetTypes throws if any type cannot be loaded; the types that did load
                        // are still searched, and the broken ones are left null.
                        Type[] types;
                        try{ types = asm.Item1.GetTypes(); }
                        catch(ReflectionTypeLoadException e){ types = e.Types; }
                        foreach (Type type in types)
                        {
                            // Only concrete types can be instantiated; interfaces and abstract
                            // classes that satisfy T are skipped.
                            if (type != null && !type.IsInterface && !type.IsAbstract)
                            {
                                if (objType.IsAssignableFrom(type))
                                {
                                    pluginTypes.Add(new Tuple<Type,string>(type,asm.Item2));
                                }
                            }
                        }
                    }
                }
                catch(Exception){ Logger.Log.LogDebug("Problem loading assembly"+asm.ToString()); }
            }

            // convert to callable
            List<Tuple<Type,string,Func<T>>> rtn = new List<Tuple<Type, string, Func<T>>>(pluginTypes.Count);
            foreach (var pluginType in pluginTypes)
            {
                rtn.Add(new Tuple<Type,string,Func<T>>(pluginType.Item1,pluginType.Item2,CreateFunction<T>(pluginType.Item1)));
            }

            return rtn;
        }

    }

}
