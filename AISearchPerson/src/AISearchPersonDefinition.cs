using System.Collections.Generic;
using AISearchPerson.SearchAgent;
using VideoOS.Platform;
using VideoOS.Platform.Search;

namespace AISearchPerson
{
    /// <summary>
    /// The plug-in definition that the client loads from this DLL (named in plugin.def). Init
    /// registers the person search agent.
    /// </summary>
    public class AISearchPersonDefinition : PluginDefinition
    {
        private readonly List<SearchAgentPlugin> _searchAgentPlugins = new List<SearchAgentPlugin>();

        public override void Init()
        {
            _searchAgentPlugins.Add(new PersonSearchAgentPlugin());
        }

        public override void Close()
        {
            _searchAgentPlugins.Clear();
        }

        public override List<SearchAgentPlugin> SearchAgentPlugins => _searchAgentPlugins;
    }
}
