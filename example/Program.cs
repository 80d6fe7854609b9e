// Stands in for the host program, which is not here: it opens a model file in the stand-in of the
// host's API, finds the plug-ins through MEF as the host does and asks each for its values.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Linq;
using Tekla.Structures.CustomPropertyPlugin;
using Tekla.Structures.Model;

namespace HollowCoreQuantities.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <model file> <object id>...");
                return 1;
            }

            ModelFile.Load(args[0]);
            var container = new CompositionContainer(new DirectoryCatalog(AppContext.BaseDirectory, "HollowCoreQuantities.dll"));
            var plugins = container.GetExports<ICustomPropertyPlugin, IDictionary<string, object>>()
                .OrderBy(plugin => (string) plugin.Metadata["CustomProperty"], StringComparer.Ordinal).ToList();
            foreach (string argument in args.Skip(1))
            {
                int objectId = int.Parse(argument, CultureInfo.InvariantCulture);
                foreach (var plugin in plugins)
                {
                    Console.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}", objectId, plugin.Metadata["CustomProperty"],
                        plugin.Value.GetDoubleProperty(objectId).ToString(CultureInfo.InvariantCulture),
                        plugin.Value.GetIntegerProperty(objectId), plugin.Value.GetStringProperty(objectId));
                }
            }
            return 0;
        }
    }
}
