/*
 * Each person filter tells the client what input it takes by comparing itself with the static
 * filters of PersonSearchDefinition. A match on gender, top, bottom, hat or bag gets a selection
 * of two fixed ids, each paired with its localized text. Anything else, including the colour
 * filters and any PersonSearchFilter made outside PersonSearchDefinition, falls through to a
 * free-text configuration. The text lookups go through the Language singleton, so they need it to
 * be initialized first.
 */
using CommonLibrary;
using System;
using VideoOS.Platform.Search;

namespace AISearchPerson.SearchAgent
{
    /// <summary>
    /// One of the seven person filters of PersonSearchDefinition. The gender, top, bottom, hat and
    /// bag filters offer their two choices under these ids; the two colour filters take free text.
    /// </summary>
    public class PersonSearchFilter : SearchFilter
    {
        /// <summary>
        /// These are instance fields with fixed values, so every filter object carries all ten ids;
        /// a caller can read them from any filter, as the tests do from the gender filter, to match
        /// the keys of a selection.
        /// </summary>
        public readonly Guid GuidPersonMale = new Guid("78cf658e-2fe4-4998-9e9b-58bf7141142f");
        public readonly Guid GuidPersonFemale = new Guid("d138691a-1ba1-4b73-b20b-e4e825f1073d");
        public readonly Guid GuidPersonClothingUpLong = new Guid("c95d35e3-c182-4e85-8156-908415aeaabd");
        public readonly Guid GuidPersonClothingUpShort = new Guid("cfecee1f-6a73-45f4-a28a-93dc57b381c6");
        public readonly Guid GuidPersonClothingLowLong = new Guid("8127596f-a5f7-4d31-a5af-cd801358151e");
        public readonly Guid GuidPersonClothingLowShort = new Guid("f949e5ab-b7b8-4f09-87fc-480f149f05ef");
        public readonly Guid GuidPersonHat = new Guid("393cba36-94ef-4458-9ca7-0e1815d333af");
        public readonly Guid GuidPersonNoHat = new Guid("ecd94548-a31e-4b23-976c-d94a51702a3a");
        public readonly Guid GuidPersonBag = new Guid("5e4abf1e-71a2-416d-8fd6-3f9dd98b26e3");
        public readonly Guid GuidPersonNoBag = new Guid("428092f6-ae8f-4def-adfe-feca0ea8d60a");

        public override FilterConfigurationBase GetFilterConfiguration()
        {
            // The checks run in turn and the first match wins; each of the five returns its own
            // pair of ids.
            if (this == PersonSearchDefinition.PersonGenderFilter)
                return GetChoices(GuidPersonMale, "IDS_CMS_MALE", GuidPersonFemale, "IDS_CMS_FEMALE");
            if (this == PersonSearchDefinition.PersonClothingUpFilter)
                return GetChoices(GuidPersonClothingUpLong, "IDS_CMS_CLOTH_LONG", GuidPersonClothingUpShort, "IDS_CMS_CLOTH_SHORT");
            if (this == PersonSearchDefinition.PersonClothingLowFilter)
                return GetChoices(GuidPersonClothingLowLong, "IDS_CMS_CLOTH_LONG", GuidPersonClothingLowShort, "IDS_CMS_CLOTH_SHORT");
            if (this == PersonSearchDefinition.PersonHatFilter)
                return GetChoices(GuidPersonHat, "IDS_CMS_HAT", GuidPersonNoHat, "IDS_CMS_NO_HAT");
            if (this == PersonSearchDefinition.PersonBagFilter)
                return GetChoices(GuidPersonBag, "IDS_CMS_BAG", GuidPersonNoBag, "IDS_CMS_NO_BAG");
            // This is the fallback for every filter that matched none of the five checks above.
            return new StringFilterConfiguration();
        }

        /// <summary>
        /// Items is a dictionary, so the two ids must differ, or the second Add throws. Choices
        /// keep the order they are added in, first id then second.
        /// </summary>
        private static SelectionFilterConfiguration GetChoices(Guid id1, string textId1, Guid id2, string textId2)
        {
            SelectionFilterConfiguration configuration = new SelectionFilterConfiguration();
            configuration.Items.Add(id1, Language.GetInstance().GetText(textId1));
            configuration.Items.Add(id2, Language.GetInstance().GetText(textId2));
            return configuration;
        }
    }
}
