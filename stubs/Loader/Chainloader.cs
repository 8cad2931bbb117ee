// Stand-in for the BepInEx chainloader: loads a plug-in's DLL and adds its [BepInPlugin] class to the loader's object.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static GameObject managerObject;

        // Stand-in entry. The libraries the plug-in uses are plug-ins of the stand-in assembly; like every
        // plug-in in the folder they start first, once per process.
        public static BaseUnityPlugin LoadPlugin(string dllPath)
        {
            // Like the loader with its plugins folder, every assembly beside the plug-in is loaded.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(dllPath)), "*.dll"))
            {
                Load(file);
            }
            Assembly assembly = Load(dllPath);
            if (managerObject == null)
            {
                managerObject = new GameObject("BepInEx_Manager");
                Object.DontDestroyOnLoad(managerObject);
                Engine.Keep(managerObject);
                foreach (Type library in PluginTypes(typeof(Chainloader).Assembly))
                {
                    managerObject.AddComponent(library);
                }
            }
            Type pluginType = PluginTypes(assembly).FirstOrDefault() ?? throw new ArgumentException(dllPath + " holds no [BepInPlugin] class");
            return (BaseUnityPlugin)managerObject.AddComponent(pluginType);
        }

        private static Assembly Load(string path)
        {
            AssemblyName name = AssemblyName.GetAssemblyName(path);
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name);
            if (loaded != null)
            {
                return loaded;
            }
            try
            {
                return Assembly.Load(name);
            }
            catch (FileNotFoundException)
            {
                return Assembly.LoadFrom(path);
            }
        }

        private static Type[] PluginTypes(Assembly assembly)
        {
            return assembly.GetTypes().Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null).ToArray();
        }
    }
}
