/*
 * Registers the person search with the platform search framework. It supplies a fixed id and name,
 * and creates a PersonSearchDefinition for each search scope. On Init it builds a filter category
 * that holds the seven static person filters under a localized title and the person icon.
 */
using System;
using System.Drawing;
using System.Threading;
using CommonLibrary;
using VideoOS.Platform;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterCategories;


namespace AISearchPerson.SearchAgent
{
    public class PersonSearchAgentPlugin : SearchAgentPlugin
    {
        public override SearchFilterCategory SearchFilterCategory { get; protected set; }

        public override Guid Id { get; protected set; } = new Guid("526cb5ff-e7b2-40b5-997f-4170fbf2a32f");

        public override string Name { get; protected set; } = "PersonAgentPlugin";

        private bool _initialized = false;

        public override SearchDefinition CreateSearchDefinition(SearchScope searchScope)
        {
            return new PersonSearchDefinition(searchScope);
        }

        /// <summary>
        /// Language is loaded and switched to the current UI culture on every call. The category is
        /// built only on the first call, so its title keeps the language of that first call.
        /// </summary>
        public override void Init()
        {
            Language.GetInstance().InitLanguage();
            Language.GetInstance().SetLanguage(Thread.CurrentThread.CurrentUICulture);
            if (!_initialized)
            {
                Icon icon = Properties.Resource1.icon_person;
                SearchFilterCategory = new OtherSearchFilterCategory(Language.GetInstance().GetText("IDS_CMS_HUMAN"), icon,
                    new SearchFilter[]
                    {
                        PersonSearchDefinition.PersonGenderFilter,
                        PersonSearchDefinition.PersonClothingUpFilter,
                        PersonSearchDefinition.PersonClothingUpColorFilter,
                        PersonSearchDefinition.PersonClothingLowFilter,
                        PersonSearchDefinition.PersonClothingLowColorFilter,
                        PersonSearchDefinition.PersonHatFilter,
                        PersonSearchDefinition.PersonBagFilter
                    });
                _initialized = true;
            }
        }

        public override void Close()
        {
        }
    }
}
