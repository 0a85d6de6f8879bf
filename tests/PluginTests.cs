/*
 * These tests drive the person search plug-in against site folders made by TestSite. A search test
 * logs in to a site whose events.txt holds tab-separated person events, then loads the agent
 * through AISearchPersonDefinition. It sets filters as the client would, runs a search, and reads
 * the batches raised through SearchResultsReady. Configuration holds whichever site was loaded
 * last, so each search test logs in to its own site first. The decoding and property tests skip
 * the search and feed tags or fields straight into person_v1 and AISearchPersonResultData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AISearchPerson;
using AISearchPerson.SearchAgent;
using CommonLibrary;
using VideoOS.Platform;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterCategories;
using VideoOS.Platform.Search.FilterValues;
using Xunit;
using static Tests.TestSite;

namespace Tests
{
    public class PluginTests
    {
        /// <summary>
        /// The time is UTC, so ToString("o") in Line ends in Z. The stub parses it back with
        /// RoundtripKind as the same UTC instant, which keeps the range checks exact to the tick.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Both Init calls run in the client's order: the definition's Init adds the agent, then
        /// the agent's own Init runs. Single fails the test unless exactly one agent is registered.
        /// </summary>
        private static PersonSearchAgentPlugin LoadAgent()
        {
            AISearchPersonDefinition plugin = new AISearchPersonDefinition();
            plugin.Init();
            PersonSearchAgentPlugin agent = (PersonSearchAgentPlugin)plugin.SearchAgentPlugins.Single();
            agent.Init();
            return agent;
        }

        /// <summary>
        /// This builds one event line in the field order the stub parser reads: camera name, event
        /// type, round-trip timestamp, tag, and a fixed point list, all joined by tabs.
        /// </summary>
        private static string Line(string camera, string type, DateTime time, string tag) => camera + "\t" + type + "\t" + time.ToString("o") + "\t" + tag + "\t0,0";

        /// <summary>A site with cameras Cam1 and Cam2 whose event server holds the given lines.</summary>
        private static List<Item> LogInToEvents(params string[] lines)
        {
            // The cameras must exist before LogIn, because Configuration reads the site's folders
            // only at login; events.txt, by contrast, is read again on every query.
            string site = Create();
            AddCamera(site, "Cam1", "");
            AddCamera(site, "Cam2", "");
            File.WriteAllLines(Path.Combine(site, "events.txt"), lines);
            LogIn(site);
            return Configuration.Instance.GetItemsByKind(Kind.Camera);
        }

        /// <summary>Sets a filter as the client does: choices by their shown names, or the text as typed.</summary>
        private static void SetFilter(SearchDefinition definition, string name, string value)
        {
            // The filter is found on a freshly loaded agent, yet SearchCriteria keys its values by
            // the filter object itself. The value therefore reaches the definition only because
            // both see the same filter instances.
            SearchFilter filter = LoadAgent().SearchFilterCategory.Filters.Single(f => f.Name == name);
            SelectionFilterConfiguration selection = filter.GetFilterConfiguration() as SelectionFilterConfiguration;
            // Choices are split on commas with empty parts dropped, and each must match exactly
            // one shown text or Single throws. So "Male,Female" selects both ids and "" selects
            // none. A text filter gets the value unsplit, spaces included, as with "Blue, White".
            definition.SearchCriteria.AddFilterValue(filter, selection == null ? (FilterValueBase)new StringFilterValue(value)
                : new SelectionFilterValue(value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(choice => selection.Items.Single(item => item.Value == choice).Key)));
        }

        private static List<List<SearchResultData>> Search(SearchDefinition definition, IEnumerable<Item> cameras, DateTime from, DateTime to)
        {
            List<List<SearchResultData>> batches = new List<List<SearchResultData>>();
            // The stub's StartSearch runs synchronously, so every batch is already collected when
            // it returns; each raised event adds one list.
            definition.SearchResultsReady += (sender, e) => batches.Add(e.Results);
            definition.StartSearch(Guid.NewGuid(), from, to, cameras, CancellationToken.None);
            return batches;
        }

        /// <summary>
        /// This blocks on the task's Result and joins the properties as "Name: Value" with "; ",
        /// the format the expected strings below use.
        /// </summary>
        private static string Properties(SearchResultData result) =>
            string.Join("; ", result.GetResultPropertiesAsync(CancellationToken.None).Result.Select(property => property.Name + ": " + property.Value));

        [Fact]
        public void ThePluginDefinitionRegistersTheAgentWhoseInitBuildsTheLocalizedCategory()
        {
            PersonSearchAgentPlugin agent = LoadAgent();
            agent.CreateSearchDefinition(SearchScope.All);

            OtherSearchFilterCategory category = Assert.IsType<OtherSearchFilterCategory>(agent.SearchFilterCategory);
            Assert.Equal("Person", category.Name);
            Assert.NotNull(category.Icon);
            Assert.Equal(new[] { "Gender", "Top", "Top-Color", "Bottom", "Bottom-Color", "Hat", "Bag" }, category.Filters.Select(filter => filter.Name));
            // Selection filters give their shown texts in the order they were added, and each text
            // filter gives one empty string, so seven filters yield twelve entries.
            Assert.Equal(new[] { "Male", "Female", "Long", "Short", "", "Long", "Short", "", "Hat", "No hat", "Bag", "No bag" },
                category.Filters.SelectMany(filter => (filter.GetFilterConfiguration() as SelectionFilterConfiguration)?.Items.Values.ToArray() ?? new[] { "" }));
            PersonSearchFilter gender = PersonSearchDefinition.PersonGenderFilter;
            // The keys come back Male then Female because they were added in that order and
            // nothing was removed from the dictionary.
            Assert.Equal(new[] { gender.GuidPersonMale, gender.GuidPersonFemale }, ((SelectionFilterConfiguration)gender.GetFilterConfiguration()).Items.Keys);
        }

        [Fact]
        public void SearchReportsEachMatchingPersonEventOfTheCamerasAtOnce()
        {
            // The middle line's tag does not pass the Male filter, so only the first and third
            // lines come back, one from each camera.
            List<Item> cameras = LogInToEvents(
                Line("Cam1", "Person", Time, "1008200000000000"),
                Line("Cam1", "Person", Time.AddMinutes(1), "1008100000000000"),
                Line("Cam2", "Person", Time.AddMinutes(2), "1008200000000000"));
            SearchDefinition definition = LoadAgent().CreateSearchDefinition(SearchScope.All);
            SetFilter(definition, "Gender", "Male");

            List<List<SearchResultData>> batches = Search(definition, cameras, Time.AddHours(-1), Time.AddHours(1));

            // Each batch holds a single result, so results are reported one event at a time rather
            // than gathered into one list.
            Assert.All(batches, batch => Assert.Single(batch));
            Assert.Equal(new[] { "Cam1 " + Time.ToString("o"), "Cam2 " + Time.AddMinutes(2).ToString("o") },
                batches.Select(batch => batch[0].Item.Name + " " + batch[0].TriggerTime.ToString("o")));
            // A result spans three seconds either side of its trigger: a trigger at T gives a
            // begin of T minus 3 s and an end of T plus 3 s.
            Assert.Equal(Time.AddSeconds(-3), batches[0][0].BeginTime);
            Assert.Equal(Time.AddSeconds(3), batches[0][0].EndTime);
        }

        [Fact]
        public void AResultShowsItsAttributesAsLocalizedProperties()
        {
            List<Item> cameras = LogInToEvents(Line("Cam1", "Person", Time, "1007138209800000"));
            // From and to are both Time, and the event at exactly Time is still returned, so the
            // range includes both of its ends.
            SearchResultData result = Search(LoadAgent().CreateSearchDefinition(SearchScope.All), cameras, Time, Time).Single().Single();

            // No filter is set, so the event comes back whatever its tag. This tag is the one the
            // decoding test below reads as a likelihood of 7, which is shown here as 0.7.
            Assert.Equal("Gender: Female; Top: Short; Color: White, Blue; Bottom: Long; Color: Gray; Accessory: No hat; Likelihood: 0.7", Properties(result));
        }

        [Theory]
        [InlineData("Hat=1 Bag=1", "Accessory: Hat , Bag")]
        [InlineData("Hat=0 Bag=2", "Accessory: No bag")]
        [InlineData("Hat=0 Bag=0", "Accessory: -")]
        [InlineData("UpColor1=0 UpColor2=4", "Top: -; Color: Red")]
        [InlineData("UpColor1=0 UpColor2=0", "Top: -; Color: -")]
        public void ResultPropertiesJoinColoursAndAccessoriesAndShowADashForNone(string fields, string expected)
        {
            // Fields are set by name through reflection, so each name must be a public ulong field
            // of person_v1. Otherwise GetField gives null, or SetValue rejects the value.
            person_v1 person = new person_v1();
            foreach (string[] field in fields.Split(' ').Select(field => field.Split('=')))
                typeof(person_v1).GetField(field[0]).SetValue(person, ulong.Parse(field[1]));
            // The result is built without an agent, so InitLanguage is called here before the
            // properties read localized texts.
            AISearchPersonResultData result = new AISearchPersonResultData(Guid.NewGuid()) { personData = person };
            Language.GetInstance().InitLanguage();

            // Contains checks a substring, so only the part each row is about is compared. The
            // rows expect a dash where nothing is known, and " , " between two accessories.
            Assert.Contains(expected, Properties(result));
        }

        [Fact]
        public void ATagDecodesIntoTheFlagsOfEachAttribute()
        {
            person_v1 person = new person_v1();
            // The copy is taken before the second SetUInt64. Its asserts pass only if Copy keeps
            // its own values rather than sharing them with person.
            person.SetUInt64(0x1007138209800000);
            person_v1 copy = person.Copy();
            person.SetUInt64(0x1008200000000000);

            Assert.Equal(new[] { copy.isFemale, copy.isUpWhite, copy.isUpBlue, copy.isUpShort, copy.isLowGray, copy.isLowLong, copy.isNoHat }, Enumerable.Repeat(true, 7));
            Assert.Equal(new[] { copy.isMale, copy.isUpRed, copy.isUpLong, copy.isLowShort, copy.isHat, copy.isBag, copy.isNoBag }, Enumerable.Repeat(false, 7));
            Assert.Equal(7UL, copy.Likelihood);
            Assert.True(person.isMale);
        }

        // Events: 0 male, long red top, short black bottom, hat, bag; 1 female, short white and
        // blue top, long gray bottom, no hat, no bag; 2 nothing known.
        [Theory]
        [InlineData("Gender", "", "0 1 2")]
        [InlineData("Gender", "Male", "0")]
        [InlineData("Gender", "Female", "1")]
        [InlineData("Gender", "Male,Female", "0 1 2")]
        [InlineData("Top", "Long", "0")]
        [InlineData("Top", "Short", "1")]
        [InlineData("Bottom", "Long", "1")]
        [InlineData("Bottom", "Short", "0")]
        [InlineData("Hat", "Hat", "0")]
        [InlineData("Hat", "No hat", "1")]
        [InlineData("Bag", "Bag", "0")]
        [InlineData("Bag", "No bag", "1")]
        [InlineData("Top-Color", "Red", "0 2")]
        [InlineData("Top-Color", "Blue", "2")]
        [InlineData("Top-Color", "Blue,White", "1 2")]
        [InlineData("Top-Color", "Blue, White", "1 2")]
        [InlineData("Top-Color", "-", "0 1 2")]
        [InlineData("Bottom-Color", "Black", "0 2")]
        [InlineData("Bottom-Color", "Gray", "1 2")]
        [InlineData("Bottom-Color", "Gray, Black", "0 1 2")]
        public void AFilterKeepsOnlyTheEventsThatMatchIt(string filter, string value, string expected)
        {
            // These are the three events described above, placed one second apart. The seconds
            // after Time in each result therefore name the event that passed.
            string[] tags = { "1008240106500000", "1007138209A00000", "1000000000000000" };
            List<Item> cameras = LogInToEvents(tags.Select((tag, i) => Line("Cam1", "Person", Time.AddSeconds(i), tag)).ToArray());
            SearchDefinition definition = LoadAgent().CreateSearchDefinition(SearchScope.All);
            // As the rows expect, event 2, with nothing known, passes every colour text. It fails
            // any selection filter unless both of its choices, or none, are picked. A colour text
            // keeps event 1 only when it names both of its top colours, and "-" keeps every event.
            SetFilter(definition, filter, value);

            List<List<SearchResultData>> batches = Search(definition, cameras, Time.AddHours(-1), Time.AddHours(1));

            // Each batch is one event, and its offset in whole seconds from Time is its index.
            Assert.Equal(expected, string.Join(" ", batches.Select(batch => (int)(batch[0].TriggerTime - Time).TotalSeconds)));
        }

        [Fact]
        public void TheQueryAsksForPersonEventsOfTheCameraByNameWithinTheRangeBothEndsIncluded()
        {
            const string tag = "1008200000000000";
            // Only the first two lines should match. The upper-case PERSON line is kept, so the
            // type is compared ignoring case. The Vehicle line, the Cam2 line, and the two lines
            // one tick outside the range are dropped.
            List<Item> cameras = LogInToEvents(
                Line("Cam1", "Person", Time, tag),
                Line("Cam1", "PERSON", Time.AddHours(1), tag),
                Line("Cam1", "Vehicle", Time, tag),
                Line("Cam2", "Person", Time, tag),
                Line("Cam1", "Person", Time.AddHours(1).AddTicks(1), tag),
                Line("Cam1", "Person", Time.AddTicks(-1), tag));

            // Only Cam1 is passed in, so the Cam2 line at Time is left out by camera name.
            List<List<SearchResultData>> batches = Search(LoadAgent().CreateSearchDefinition(SearchScope.All), cameras.Where(camera => camera.Name == "Cam1"), Time, Time.AddHours(1));

            // The results come back in the order of the lines in events.txt.
            Assert.Equal(new[] { Time, Time.AddHours(1) }, batches.Select(batch => batch[0].TriggerTime));
        }
    }
}
