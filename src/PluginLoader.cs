using System;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Text;
using FieldCommon;

namespace PluginManager
{
    /// <summary>
    /// Loads Dll files for fields into a generic list.
    /// Plugins dir must exist in the application directory
    /// to load data files
    /// </summary>
    public class PluginLoader
    {
        private string lastError;
        private List<IFieldProvider> providerCache;

        public string LastError
        {
            get { return lastError; }
            set { lastError = value; }
        }

        /// <summary>
        /// Return the plugins folder beside the executing assembly.
        /// </summary>
        /// <returns></returns>
        private string GetPluginLocation()
        {
            string path = Assembly.GetExecutingAssembly().CodeBase; //Take it  from the EXE dll folder
            //  Turn the 'file://' URI into a local path and remove the DLL's name
            path = Path.GetDirectoryName(new Uri(path).LocalPath);
            //  Return the plugins folder path
            return Path.Combine(path, @"Plugins");
        }

        /// <summary>
        /// Returns a list of plugin instances that implement the given interface
        /// e.g new PluginLoader().GetPluginList<IFieldProvider>(typeof(IFieldProvider));
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Interface"></param>
        /// <returns></returns>
        public List<T> GetPluginList<T>(Type Interface)
        {
            List<string> dllFileNames = new List<string>(); //  This will store a list of the DLLs
            List<T> plugins = new List<T>(); //  This is the list of DLLs found with the correct interface
            lastError = "";
            // Directory.GetFiles throws if the Plugins folder is absent, and that exception is
            // outside the try below, so it reaches the caller.
            dllFileNames.AddRange(Directory.GetFiles(GetPluginLocation(), "*.dll")); //  Take all the dll file paths in the plugin folder

            foreach (string dllPath in dllFileNames) //  Loop through each dll path
            {
                try
                {

                    AssemblyName an = AssemblyName.GetAssemblyName(dllPath); //  Generate assemblyName for this DLL

                    Assembly assembly = Assembly.Load(an); //  Load the assembly
                    Type[] Types = assembly.GetTypes(); //  Get the types found inside of the DLL assembly class

                    foreach (Type type in Types) //    for each type
                    {
                        // GetInterface matches by full name and also returns interfaces inherited
                        // through base classes. The cast below still needs T to be that same
                        // interface, or it throws and the rest of that DLL is skipped.
                        if (!type.IsAbstract && type.GetInterface(Interface.FullName) != null)
                        //  if the type is not abstract (an inheritable blueprint class) and inherits from the 
                        //  correct interface:
                        {
                            // Each matching type needs a public parameterless constructor;
                            // otherwise the exception ends the scan of this DLL, keeping instances
                            // already added.
                            object obj = Activator.CreateInstance(type); //  Create an instance of the class
                            plugins.Add((T)obj); //  Add that class to the current list of DLL classes!

                        } //    end if
                    } //    end foreach
                }
                catch (ReflectionTypeLoadException ex)
                {

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Message:");
                    sb.AppendLine(ex.Message);
                    sb.AppendLine("Loader Exceptions:");
                    for (int i = 0; i < ex.LoaderExceptions.Length; i++)
                    {
                        sb.AppendLine(ex.LoaderExceptions[i].Message);
                    }
                    // The log file is relative to the current working directory and is
                    // overwritten, so only the last DLL with load failures is kept.
                    System.IO.File.WriteAllText("PluginLoader.log", sb.ToString());
                }
                catch (BadImageFormatException)
                {
                    // Ignore Native DLLs
                    // Dll must be wrong format assembly.
                }
                catch (Exception ex)
                {
                    // Catch any other exception sent by CLR
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Message:");
                    sb.AppendLine(ex.Message);
                    if (ex.StackTrace != null)
                    {
                        sb.AppendLine(ex.StackTrace);
                    }
                    // Only the last failing DLL's message survives, because each failure
                    // overwrites lastError.
                    lastError = sb.ToString();
                }
            } //   end foreach
            return plugins; // return all found field plugins
        }//    end function GetPluginList()

        public IFieldProvider LoadProviderPlugin(string id)
        {
            IFieldProvider result = null;
            
            lastError = "";
            // An empty result is not cached as final, so the folder is rescanned on every call
            // until some provider is found.
            if (providerCache == null || providerCache.Count==0)
            {
                providerCache = GetPluginList<IFieldProvider>(typeof(IFieldProvider));
            }

            if (providerCache != null)
            {
                foreach (IFieldProvider p in providerCache)
                {
                    // The first provider whose Id matches wins; duplicates later in the list are
                    // never returned. Null is returned when none match.
                    if (p.Id() == id)
                    {
                        result = p;
                        break;
                    }
                }
            }

            return result;
        }
    }
}
