/*
 * Runs a person search by turning the user's filter choices into flags and then reading Person
 * alarm events for each selected camera. Seven static filter objects are shared with the plugin's
 * filter category, and each new definition renames them in the current language. Search reads
 * every filter value into booleans or colour lists first. It then asks the alarm client for event
 * lines per item within the time range, decodes each line's hex custom tag into a person_v1, drops
 * lines that fail any active filter, and fires one result per remaining line.
 */
using CommonLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Proxy.AlarmClient;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;


namespace AISearchPerson.SearchAgent
{
    public class PersonSearchDefinition : SearchDefinition
    {
        /// <summary>
        /// These instances are static, so the plugin's category and every definition refer to the
        /// same filter objects, and names set in the constructor apply to all of them.
        /// </summary>
        internal static readonly PersonSearchFilter PersonGenderFilter = new PersonSearchFilter();

        internal static readonly PersonSearchFilter PersonClothingUpFilter = new PersonSearchFilter();
        internal static readonly PersonSearchFilter PersonClothingUpColorFilter = new PersonSearchFilter();

        internal static readonly PersonSearchFilter PersonClothingLowFilter = new PersonSearchFilter();
        internal static readonly PersonSearchFilter PersonClothingLowColorFilter = new PersonSearchFilter();

        internal static readonly PersonSearchFilter PersonHatFilter = new PersonSearchFilter();

        internal static readonly PersonSearchFilter PersonBagFilter = new PersonSearchFilter();

        /// <summary>
        /// Names are reassigned on each construction, so they follow the language current at that
        /// moment. The colour filters join the part name and the colour word with a hyphen.
        /// </summary>
        public PersonSearchDefinition(SearchScope searchScope) : base(searchScope)
        {
            PersonGenderFilter.Name = Language.GetInstance().GetText("IDS_CMS_GENDER");
            PersonClothingUpFilter.Name = Language.GetInstance().GetText("IDS_CMS_CLOTH_TOP");
            PersonClothingUpColorFilter.Name = Language.GetInstance().GetText("IDS_CMS_CLOTH_TOP") + "-" + Language.GetInstance().GetText("IDS_CMS_COLOR_COLOR");
            PersonClothingLowFilter.Name = Language.GetInstance().GetText("IDS_CMS_CLOTH_BOTTOM");
            PersonClothingLowColorFilter.Name = Language.GetInstance().GetText("IDS_CMS_CLOTH_BOTTOM") + "-" + Language.GetInstance().GetText("IDS_CMS_COLOR_COLOR");
            PersonHatFilter.Name = Language.GetInstance().GetText("IDS_CMS_HAT");
            PersonBagFilter.Name = Language.GetInstance().GetText("IDS_CMS_BAG");
        }

        /// <summary>
        /// All criteria are read before any event is fetched. Each flag pair records which of its
        /// two options the user selected, and a pair restricts results only when exactly one of its
        /// options is chosen.
        /// </summary>
        protected override void Search(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items,
            CancellationToken cancellationToken)
        {
            // Every flag starts false, so a filter the user leaves empty imposes no restriction.
            bool isMale = false;
            bool isFemale = false;

            bool isUpLong = false;
            bool isUpShort = false;

            bool isUpBlack = false;
            bool isUpGray = false;
            bool isUpWhite = false;
            bool isUpRed = false;
            bool isUpOrange = false;
            bool isUpYellow = false;
            bool isUpGreen = false;
            bool isUpBlue = false;
            bool isUpPurple = false;

            bool isLowLong = false;
            bool isLowShort = false;

            bool isLowBlack = false;
            bool isLowGray = false;
            bool isLowWhite = false;
            bool isLowRed = false;
            bool isLowOrange = false;
            bool isLowYellow = false;
            bool isLowGreen = false;
            bool isLowBlue = false;
            bool isLowPurple = false;

            bool isHat = false;
            bool isNoHat = false;

            bool isBag = false;
            bool isNoBag = false;

            // Every selected id across all values of the gender filter is checked; ids matching
            // neither known guid are ignored.
            ReadOnlyCollection<FilterValueBase> pGender = SearchCriteria.GetFilterValues(PersonGenderFilter);
            foreach (SelectionFilterValue i in pGender)
            {
                foreach (Guid j in i.SelectedIds)
                {
                    if (j == PersonGenderFilter.GuidPersonMale)
                    {
                        isMale = true;
                    }
                    else if (j == PersonGenderFilter.GuidPersonFemale)
                    {
                        isFemale = true;
                    }
                }
            }

            ReadOnlyCollection<FilterValueBase> pClothingUp = SearchCriteria.GetFilterValues(PersonClothingUpFilter);
            foreach (SelectionFilterValue i in pClothingUp)
            {
                foreach (Guid j in i.SelectedIds)
                {
                    if (j == PersonClothingUpFilter.GuidPersonClothingUpLong)
                    {
                        isUpLong = true;
                    }
                    else if (j == PersonClothingUpFilter.GuidPersonClothingUpShort)
                    {
                        isUpShort = true;
                    }
                }
            }

            // Colour filters are text filters rather than selections, and only the first value is
            // read. rgsText1 stays null when the filter has no value, which later switches the top
            // colour test off.
            ReadOnlyCollection<FilterValueBase> pClothingUpColor = SearchCriteria.GetFilterValues(PersonClothingUpColorFilter);
            string[] rgsText1 = null;
            if (pClothingUpColor.Count > 0)
            {
                // The text is split on commas, and each piece, trimmed of spaces, is compared
                // exactly to the localized colour names. Unknown names are ignored.
                rgsText1 = Array.ConvertAll((pClothingUpColor[0] as StringFilterValue).Text.Split(','), s => s.Trim());
                foreach (string i in rgsText1)
                {
                    if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_BLACK"))
                    {
                        isUpBlack = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_GRAY"))
                    {
                        isUpGray = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_WHITE"))
                    {
                        isUpWhite = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_RED"))
                    {
                        isUpRed = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_ORANGE"))
                    {
                        isUpOrange = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_YELLOW"))
                    {
                        isUpYellow = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_GREEN"))
                    {
                        isUpGreen = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_BLUE"))
                    {
                        isUpBlue = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_PURPLE"))
                    {
                        isUpPurple = true;
                    }
                }
            }

            // Bottom length, hat and bag selections are read the same way as gender, each into its
            // own pair of flags.
            ReadOnlyCollection<FilterValueBase> pClothingLow = SearchCriteria.GetFilterValues(PersonClothingLowFilter);
            foreach (SelectionFilterValue i in pClothingLow)
            {
                foreach (Guid j in i.SelectedIds)
                {
                    if (j == PersonClothingLowFilter.GuidPersonClothingLowLong)
                    {
                        isLowLong = true;
                    }
                    else if (j == PersonClothingLowFilter.GuidPersonClothingLowShort)
                    {
                        isLowShort = true;
                    }
                }
            }

            // Bottom colours are parsed the same way as top colours; a null rgsText2 means there
            // is no bottom colour test.
            ReadOnlyCollection<FilterValueBase> pClothingLowColor = SearchCriteria.GetFilterValues(PersonClothingLowColorFilter);
            string[] rgsText2 = null;
            if (pClothingLowColor.Count > 0)
            {
                rgsText2 = Array.ConvertAll((pClothingLowColor[0] as StringFilterValue).Text.Split(','), s => s.Trim());
                foreach (string i in rgsText2)
                {
                    if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_BLACK"))
                    {
                        isLowBlack = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_GRAY"))
                    {
                        isLowGray = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_WHITE"))
                    {
                        isLowWhite = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_RED"))
                    {
                        isLowRed = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_ORANGE"))
                    {
                        isLowOrange = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_YELLOW"))
                    {
                        isLowYellow = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_GREEN"))
                    {
                        isLowGreen = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_BLUE"))
                    {
                        isLowBlue = true;
                    }

                    else if (i == Language.GetInstance().GetText("IDS_CMS_COLOR_PURPLE"))
                    {
                        isLowPurple = true;
                    }
                }
            }

            ReadOnlyCollection<FilterValueBase> pHat = SearchCriteria.GetFilterValues(PersonHatFilter);
            foreach (SelectionFilterValue i in pHat)
            {
                foreach (Guid j in i.SelectedIds)
                {
                    if (j == PersonHatFilter.GuidPersonHat)
                    {
                        isHat = true;
                    }
                    else if (j == PersonHatFilter.GuidPersonNoHat)
                    {
                        isNoHat = true;
                    }
                }
            }

            ReadOnlyCollection<FilterValueBase> pBag = SearchCriteria.GetFilterValues(PersonBagFilter);
            foreach (SelectionFilterValue i in pBag)
            {
                foreach (Guid j in i.SelectedIds)
                {
                    if (j == PersonBagFilter.GuidPersonBag)
                    {
                        isBag = true;
                    }
                    else if (j == PersonBagFilter.GuidPersonNoBag)
                    {
                        isNoBag = true;
                    }
                }
            }

            // One alarm client for the master site's server is used for every item.
            IAlarmClient alarmClient = new AlarmClientManager().GetAlarmClient(EnvironmentManager.Instance.MasterSite.ServerId);
            foreach (Item item in items)
            {
                // Each item is queried from index 0 for at most 10000 event lines; any lines past
                // that count are not fetched.
                int indexFirstResult = 0;
                int maxAlarms = 10000;

                VideoOS.Platform.Proxy.Alarm.EventFilter filter = new VideoOS.Platform.Proxy.Alarm.EventFilter();
                // All four conditions must hold. The event's video source name equals the item's
                // name, its timestamp lies between from and to inclusive, and its definition uid
                // matches "Person" under the LowerCaseEquals operator.
                filter.Conditions = new VideoOS.Platform.Proxy.Alarm.Condition[]
                {
                    new VideoOS.Platform.Proxy.Alarm.Condition
                    {
                        Operator = VideoOS.Platform.Proxy.Alarm.Operator.Equals,
                        Target = VideoOS.Platform.Proxy.Alarm.Target.VideoSourceName,
                        Value = item.Name
                    },
                    new VideoOS.Platform.Proxy.Alarm.Condition
                    {
                        Operator = VideoOS.Platform.Proxy.Alarm.Operator.LessThanOrEqual,
                        Target = VideoOS.Platform.Proxy.Alarm.Target.Timestamp,
                        Value = to
                    },
                    new VideoOS.Platform.Proxy.Alarm.Condition
                    {
                        Operator = VideoOS.Platform.Proxy.Alarm.Operator.GreaterThanOrEqual,
                        Target = VideoOS.Platform.Proxy.Alarm.Target.Timestamp,
                        Value = from
                    },
                    new VideoOS.Platform.Proxy.Alarm.Condition
                    {
                        Operator = VideoOS.Platform.Proxy.Alarm.Operator.LowerCaseEquals,
                        Target = VideoOS.Platform.Proxy.Alarm.Target.DefinitionUid,
                        Value = "Person"
                    }
                };
                VideoOS.Platform.Proxy.Alarm.EventLine[] eventLines = alarmClient.GetEventLines(indexFirstResult, maxAlarms, filter);
                // One person_v1 is reused for all lines of this item and refilled by SetUInt64
                // each time. That is why each result takes the value returned by Copy instead of
                // this shared object.
                person_v1 personData = new person_v1();
                foreach (VideoOS.Platform.Proxy.Alarm.EventLine eventLine in eventLines)
                {
                    // CustomTag is read as hexadecimal text into a 64-bit value, and personData's
                    // flags are then read from it. Text that is not valid hex makes Parse throw,
                    // which ends the search.
                    personData.SetUInt64(UInt64.Parse(eventLine.CustomTag, System.Globalization.NumberStyles.HexNumber));

                    // With only male selected, a person not flagged male is skipped, and likewise
                    // with only female selected. With both or neither selected, gender does not
                    // filter. For example, isMale true and isFemale false drops a line whose
                    // personData.isMale is false.
                    if (isMale && !isFemale && !personData.isMale)
                        continue;
                    if (!isMale && isFemale && !personData.isFemale)
                        continue;

                    if (isUpLong && !isUpShort && !personData.isUpLong)
                        continue;
                    if (!isUpLong && isUpShort && !personData.isUpShort)
                        continue;
                    // The top colour test runs only when colour text was given and its first piece
                    // is not a dash. It rejects a person who has any colour the user did not list.
                    // Selecting black and red keeps a person flagged only black but drops one
                    // flagged black and blue, and a person with no colour flags passes.
                    if (rgsText1 != null && rgsText1[0] != "-" &&
                        ((personData.isUpBlack && !isUpBlack) ||
                        (personData.isUpGray && !isUpGray) ||
                        (personData.isUpWhite && !isUpWhite) ||
                        (personData.isUpRed && !isUpRed) ||
                        (personData.isUpOrange && !isUpOrange) ||
                        (personData.isUpYellow && !isUpYellow) ||
                        (personData.isUpGreen && !isUpGreen) ||
                        (personData.isUpBlue && !isUpBlue) ||
                        (personData.isUpPurple && !isUpPurple))
                        )
                        continue;
                    // Bottom length and colour checks mirror the top ones, using the bottom flags
                    // and rgsText2.
                    if (isLowLong && !isLowShort && !personData.isLowLong)
                        continue;
                    if (!isLowLong && isLowShort && !personData.isLowShort)
                        continue;
                    if (rgsText2 != null && rgsText2[0] != "-" &&
                        ((personData.isLowBlack && !isLowBlack) ||
                        (personData.isLowGray && !isLowGray) ||
                        (personData.isLowWhite && !isLowWhite) ||
                        (personData.isLowRed && !isLowRed) ||
                        (personData.isLowOrange && !isLowOrange) ||
                        (personData.isLowYellow && !isLowYellow) ||
                        (personData.isLowGreen && !isLowGreen) ||
                        (personData.isLowBlue && !isLowBlue) ||
                        (personData.isLowPurple && !isLowPurple))
                        )
                        continue;

                    // Hat and bag follow the same exactly-one-option rule as gender.
                    if (isHat && !isNoHat && !personData.isHat)
                        continue;
                    if (!isHat && isNoHat && !personData.isNoHat)
                        continue;

                    if (isBag && !isNoBag && !personData.isBag)
                        continue;
                    if (!isBag && isNoBag && !personData.isNoBag)
                        continue;

                    // The result covers a six-second window, from three seconds before to three
                    // seconds after the event timestamp, with the trigger at the timestamp itself.
                    AISearchPersonResultData resultData = new AISearchPersonResultData(Guid.NewGuid())
                    {
                        Item = item,
                        BeginTime = eventLine.Timestamp.AddSeconds(-3),
                        EndTime = eventLine.Timestamp.AddSeconds(3),
                        TriggerTime = eventLine.Timestamp,
                        personData = personData.Copy()
                    };


                    // Each remaining line is reported at once as its own one-element batch for
                    // this session, rather than collected per item.
                    FireSearchResultsReadyEvent(sessionId, new[]
                    {
                        resultData
                    });
                }
            }
        }
    }
}
