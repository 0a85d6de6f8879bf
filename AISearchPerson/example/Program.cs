// Example host: does the VMS client's part for a search plug-in, and no more. It logs in to the
// site, loads the plug-ins that plugin.def names, sets the filter values given as arguments and
// prints each result with its properties.
//
// AISearchPersonExample <plug-in folder> ["<filter name>=<choice>[,<choice>]" ...] [--from TIME] [--to TIME]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml;
using VideoOS.Platform;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;
using VideoOS.Platform.Search.Results;

namespace AISearchPersonExample
{
    static class Program
    {
        /// <summary>
        /// Returns 2 when no plug-in folder is given, 1 when an argument, format, web or I/O error
        /// stops the run, and 0 otherwise; any other exception is not caught here and leaves Main.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: AISearchPersonExample <plug-in folder> [\"<filter name>=<choice>[,<choice>]\" ...] [--from TIME] [--to TIME]");
                return 2;
            }
            try
            {
                // The search window defaults to the 24 hours up to now; --from and --to override
                // either end on its own.
                DateTime to = DateTime.Now;
                DateTime from = to.AddHours(-24);
                List<string> filterArgs = new List<string>();
                // Starts at 1 because args[0] is the plug-in folder. Every argument that is not a
                // complete --from or --to pair is kept as a filter argument, so a trailing
                // "--from" with no value reaches Search and fails there with "No filter named".
                for (int i = 1; i < args.Length; i++)
                {
                    // DateTime.Parse throws FormatException on a bad time, which the catch below
                    // turns into exit code 1.
                    if (args[i] == "--from" && i + 1 < args.Length)
                        from = DateTime.Parse(args[++i]);
                    else if (args[i] == "--to" && i + 1 < args.Length)
                        to = DateTime.Parse(args[++i]);
                    else
                        filterArgs.Add(args[i]);
                }

                Uri server = new Uri("http://localhost");
                VideoOS.Platform.SDK.Environment.Initialize();
                VideoOS.Platform.SDK.Environment.AddServer(server, CredentialCache.DefaultNetworkCredentials, false);
                // Login throws WebException when the site cannot be reached, so a missing site
                // also ends with exit code 1.
                VideoOS.Platform.SDK.Environment.Login(server, false);
                // Collected once, before any plug-in loads, and the same camera list is passed to
                // every agent's search.
                List<Item> cameras = GetCameras(Configuration.Instance.GetItemsByKind(Kind.Camera)).ToList();

                // As the client does for its plug-ins: an assembly that a plug-in needs is looked
                // for beside the plug-in.
                AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                {
                    // Only the simple name is used, so a request for "Foo, Version=..." looks for
                    // Foo.dll in the plug-in folder. Returning null leaves the load to fail as it
                    // would without this handler.
                    string path = Path.Combine(Path.GetFullPath(args[0]), new AssemblyName(e.Name).Name + ".dll");
                    return File.Exists(path) ? Assembly.LoadFrom(path) : null;
                };
                XmlDocument pluginDef = new XmlDocument();
                // The file must hold /plugin/file elements whose name attribute is a path relative
                // to the plug-in folder.
                pluginDef.Load(Path.Combine(args[0], "plugin.def"));
                foreach (XmlElement file in pluginDef.SelectNodes("/plugin/file"))
                {
                    Assembly assembly = Assembly.LoadFrom(Path.Combine(args[0], file.GetAttribute("name")));
                    // Every non-abstract PluginDefinition type in each listed assembly is created,
                    // so each one needs a public parameterless constructor.
                    foreach (Type type in assembly.GetTypes().Where(t => typeof(PluginDefinition).IsAssignableFrom(t) && !t.IsAbstract))
                    {
                        PluginDefinition plugin = (PluginDefinition)Activator.CreateInstance(type);
                        plugin.Init();
                        foreach (SearchAgentPlugin agent in plugin.SearchAgentPlugins)
                        {
                            agent.Init();
                            // Each agent gets its own search definition, but all of them receive
                            // the same filter arguments and time window.
                            Search(agent.CreateSearchDefinition(SearchScope.All), agent.SearchFilterCategory, filterArgs, from, to, cameras);
                            agent.Close();
                        }
                        plugin.Close();
                    }
                }
                return 0;
            }
            catch (Exception exp) when (exp is ArgumentException || exp is FormatException || exp is WebException || exp is IOException)
            {
                Console.Error.WriteLine(exp.Message);
                return 1;
            }
        }

        private static IEnumerable<Item> GetCameras(IEnumerable<Item> items)
        {
            // Camera items are kept and any other item is replaced by its cameras, found by
            // recursing into its children. For example, a group holding two cameras and a subgroup
            // with one camera yields three cameras.
            return items.SelectMany(item => item.FQID.Kind == Kind.Camera ? new[] { item } : GetCameras(item.GetChildren()));
        }

        private static void Search(SearchDefinition definition, SearchFilterCategory category, List<string> filterArgs, DateTime from, DateTime to, List<Item> cameras)
        {
            Console.WriteLine("Category: " + category.Name);
            foreach (SearchFilter filter in category.Filters)
            {
                SelectionFilterConfiguration selection = filter.GetFilterConfiguration() as SelectionFilterConfiguration;
                // Selection filters list their choices by display text; any other filter is shown
                // as free text.
                Console.WriteLine("  " + filter.Name + ": " + (selection == null ? "(text)" : string.Join(", ", selection.Items.Values)));
            }

            foreach (string filterArg in filterArgs)
            {
                // The split stops at the first '=': "Color=red,blue" gives "Color" and "red,blue",
                // and "a=b=c" gives "a" and "b=c". An argument with no '=' gets an empty value.
                string[] nameValue = filterArg.Split(new[] { '=' }, 2);
                SearchFilter filter = category.Filters.FirstOrDefault(f => f.Name == nameValue[0]);
                if (filter == null)
                    throw new ArgumentException("No filter named \"" + nameValue[0] + "\"");
                string value = nameValue.Length > 1 ? nameValue[1] : "";
                SelectionFilterConfiguration selection = filter.GetFilterConfiguration() as SelectionFilterConfiguration;
                if (selection == null)
                {
                    // A free-text filter takes the whole value unchanged, including any commas.
                    definition.SearchCriteria.AddFilterValue(filter, new StringFilterValue(value));
                    continue;
                }
                List<Guid> ids = new List<Guid>();
                // Empty entries are dropped, so "red,,blue" gives two choices and an empty value
                // gives an empty id list.
                foreach (string choice in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!selection.Items.ContainsValue(choice))
                        throw new ArgumentException(filter.Name + " offers no choice \"" + choice + "\"");
                    // Choices are matched by display text, and when two items share the same text,
                    // the first key is used.
                    ids.Add(selection.Items.First(item => item.Value == choice).Key);
                }
                definition.SearchCriteria.AddFilterValue(filter, new SelectionFilterValue(ids));
            }

            Console.WriteLine("Search " + from.ToString("yyyy-MM-dd HH:mm:ss") + " to " + to.ToString("yyyy-MM-dd HH:mm:ss") + " on " + cameras.Count + " camera(s)");
            int found = 0;
            definition.SearchResultsReady += (sender, e) =>
            {
                foreach (SearchResultData result in e.Results)
                {
                    found++;
                    Console.WriteLine(result.Item.Name + "  " + result.TriggerTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    // Blocks on each result's properties before moving on to the next result.
                    foreach (ResultProperty property in result.GetResultPropertiesAsync(CancellationToken.None).Result)
                        Console.WriteLine("    " + property.Name + ": " + property.Value);
                }
            };
            definition.StartSearch(Guid.NewGuid(), from, to, cameras, CancellationToken.None);
            // found is read as soon as StartSearch returns, so only results raised by then are
            // counted.
            Console.WriteLine(found + " found");
        }
    }
}
