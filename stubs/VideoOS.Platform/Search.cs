// Stand-in for the VMS SDK search API (not the real SDK): what a search plug-in derives from,
// plus the public calls the client makes (set filter values, start a search, read properties).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform.Search.FilterValues;
using VideoOS.Platform.Search.Results;

namespace VideoOS.Platform
{
    /// <summary>The class a plug-in's DLL exposes for the client to load.</summary>
    public abstract class PluginDefinition
    {
        /// <summary>
        /// The SDK's PluginDefinition also requires identity members such as Id and Name; this stub
        /// asks only for Init and Close and, by default, lists no search agents.
        /// </summary>
        public abstract void Init();
        public abstract void Close();
        public virtual List<Search.SearchAgentPlugin> SearchAgentPlugins => new List<Search.SearchAgentPlugin>();
    }
}

namespace VideoOS.Platform.Search
{
    public enum SearchScope
    {
        All
    }

    public abstract class SearchAgentPlugin
    {
        public abstract Guid Id { get; protected set; }
        public abstract string Name { get; protected set; }
        public abstract SearchFilterCategory SearchFilterCategory { get; protected set; }
        public abstract void Init();
        public abstract void Close();
        public abstract SearchDefinition CreateSearchDefinition(SearchScope searchScope);
    }

    public abstract class SearchFilterCategory
    {
        protected SearchFilterCategory(string name, Icon icon, IEnumerable<SearchFilter> filters)
        {
            Name = name;
            Icon = icon;
            Filters = filters.ToList().AsReadOnly();
        }

        public string Name { get; }
        public Icon Icon { get; }
        public ReadOnlyCollection<SearchFilter> Filters { get; }
    }

    public abstract class SearchFilter
    {
        public string Name { get; set; }
        public abstract FilterConfigurationBase GetFilterConfiguration();
    }

    public abstract class FilterConfigurationBase
    {
    }

    /// <summary>The choices a selection filter offers, by id.</summary>
    public class SelectionFilterConfiguration : FilterConfigurationBase
    {
        public Dictionary<Guid, string> Items { get; } = new Dictionary<Guid, string>();
    }

    /// <summary>A filter that takes free text.</summary>
    public class StringFilterConfiguration : FilterConfigurationBase
    {
    }

    public class SearchCriteria
    {
        private readonly Dictionary<SearchFilter, List<FilterValueBase>> _values = new Dictionary<SearchFilter, List<FilterValueBase>>();

        public ReadOnlyCollection<FilterValueBase> GetFilterValues(SearchFilter filter)
        {
            return _values.TryGetValue(filter, out List<FilterValueBase> values) ? values.AsReadOnly() : new List<FilterValueBase>().AsReadOnly();
        }

        public void AddFilterValue(SearchFilter filter, FilterValueBase value)
        {
            if (!_values.ContainsKey(filter))
                _values[filter] = new List<FilterValueBase>();
            _values[filter].Add(value);
        }
    }

    public abstract class SearchDefinition
    {
        protected SearchDefinition(SearchScope searchScope)
        {
        }

        public SearchCriteria SearchCriteria { get; } = new SearchCriteria();

        public event EventHandler<SearchResultsReadyEventArgs> SearchResultsReady;

        /// <summary>Runs the search on the caller's thread; results arrive through SearchResultsReady.</summary>
        public void StartSearch(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items, CancellationToken cancellationToken)
        {
            Search(sessionId, from, to, items, cancellationToken);
        }

        protected abstract void Search(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items, CancellationToken cancellationToken);

        protected void FireSearchResultsReadyEvent(Guid sessionId, IEnumerable<SearchResultData> results)
        {
            SearchResultsReady?.Invoke(this, new SearchResultsReadyEventArgs { SessionId = sessionId, Results = results.ToList() });
        }
    }

    public class SearchResultsReadyEventArgs : EventArgs
    {
        public Guid SessionId { get; internal set; }
        public List<SearchResultData> Results { get; internal set; }
    }

    public abstract class SearchResultData
    {
        protected SearchResultData(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
        public Item Item { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime TriggerTime { get; set; }

        public Task<ICollection<ResultProperty>> GetResultPropertiesAsync(CancellationToken token) => GetPropertiesAsync(token);

        protected abstract Task<ICollection<ResultProperty>> GetPropertiesAsync(CancellationToken token);
    }
}

namespace VideoOS.Platform.Search.FilterCategories
{
    /// <summary>A category of the plug-in's own, shown with its name and icon.</summary>
    public class OtherSearchFilterCategory : SearchFilterCategory
    {
        public OtherSearchFilterCategory(string name, Icon icon, IEnumerable<SearchFilter> filters) : base(name, icon, filters)
        {
        }
    }
}

namespace VideoOS.Platform.Search.FilterValues
{
    public abstract class FilterValueBase
    {
    }

    public class SelectionFilterValue : FilterValueBase
    {
        public SelectionFilterValue(IEnumerable<Guid> selectedIds)
        {
            SelectedIds = selectedIds.ToList().AsReadOnly();
        }

        public ReadOnlyCollection<Guid> SelectedIds { get; }
    }

    public class StringFilterValue : FilterValueBase
    {
        public StringFilterValue(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}

namespace VideoOS.Platform.Search.Results
{
    public class ResultProperty
    {
        public ResultProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }
}
