using System;
using FieldCommon;
using PluginManager;

namespace Example
{
    /// <summary>
    /// Plays the library's caller: lists the providers in bin/Plugins,
    /// then looks up each id given on the command line.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            PluginLoader loader = new PluginLoader();
            foreach (IFieldProvider p in loader.GetPluginList<IFieldProvider>(typeof(IFieldProvider)))
            {
                Console.WriteLine("provider: " + p.Id());
            }
            PrintLastError(loader);
            foreach (string id in args)
            {
                IFieldProvider p = loader.LoadProviderPlugin(id);
                Console.WriteLine(id + ": " + (p == null ? "none matched" : p.GetType().Name));
                PrintLastError(loader);
            }
        }

        static void PrintLastError(PluginLoader loader)
        {
            if (loader.LastError != "")
            {
                Console.WriteLine("LastError: " + loader.LastError);
            }
        }
    }
}
