/*
 * Turns one matched person detection into the list of labelled properties shown for a search
 * result. The search definition creates each instance and sets personData from the decoded alarm
 * tag. When properties are requested, GetPropertiesAsync reads the boolean attributes of
 * personData and renders each one as localized text through the shared Language instance. An
 * attribute with none of its flags set is shown as a dash.
 */
using CommonLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.Results;

namespace AISearchPerson.SearchAgent
{
    /// <summary>
    /// Result type whose only added state is the decoded attribute set; item, time window and
    /// trigger time are set on the base by the search definition.
    /// </summary>
    public class AISearchPersonResultData : SearchResultData
    {
        /// <summary>
        /// Must be assigned before properties are requested, because GetPropertiesAsync reads its
        /// flags directly.
        /// </summary>
        public person_v1 personData;

        Language languageInstance;

        public AISearchPersonResultData(Guid id) : base(id)
        {
            // The language instance is taken once at construction and used for every label and
            // value text built later.
            this.languageInstance = Language.GetInstance();
        }
 
        /// <summary>
        /// Builds seven properties in a fixed order: gender, top length, top colour, bottom length,
        /// bottom colour, accessory and likelihood. The token is not consulted, and the collection
        /// is returned as an already completed task.
        /// </summary>
        protected override Task<ICollection<ResultProperty>> GetPropertiesAsync(CancellationToken token)
        {
            Collection<ResultProperty> resultProperties = new Collection<ResultProperty>();
            // If both gender flags are set, male wins because it is tested first; if neither is
            // set the value is a dash. Top and bottom length follow the same pattern.
            string sGender = personData.isMale ? languageInstance.GetText("IDS_CMS_MALE") : personData.isFemale ? languageInstance.GetText("IDS_CMS_FEMALE") : "-";
            ResultProperty resultProperty1 = new ResultProperty(languageInstance.GetText("IDS_CMS_GENDER"), sGender);
            resultProperties.Add(resultProperty1);

            string sUpLongShort = personData.isUpLong ? languageInstance.GetText("IDS_CMS_CLOTH_LONG") : personData.isUpShort ? languageInstance.GetText("IDS_CMS_CLOTH_SHORT") : "-";
            ResultProperty resultProperty2 = new ResultProperty(languageInstance.GetText("IDS_CMS_CLOTH_TOP"), sUpLongShort);
            resultProperties.Add(resultProperty2);

            // Each set colour appends its name plus ", ". With top black and red set, the text
            // ends in a trailing ", ", and removing the last two characters leaves the two names
            // joined by ", ". A string of length two or less can only be empty here, meaning no
            // colour flag was set, so it becomes a dash.
            string sUpColor = "";
            sUpColor += personData.isUpBlack ? languageInstance.GetText("IDS_CMS_COLOR_BLACK") + ", " : "";
            sUpColor += personData.isUpGray ? languageInstance.GetText("IDS_CMS_COLOR_GRAY") + ", " : "";
            sUpColor += personData.isUpWhite ? languageInstance.GetText("IDS_CMS_COLOR_WHITE") + ", " : "";
            sUpColor += personData.isUpRed ? languageInstance.GetText("IDS_CMS_COLOR_RED") + ", " : "";
            sUpColor += personData.isUpOrange ? languageInstance.GetText("IDS_CMS_COLOR_ORANGE") + ", " : "";
            sUpColor += personData.isUpYellow ? languageInstance.GetText("IDS_CMS_COLOR_YELLOW") + ", " : "";
            sUpColor += personData.isUpGreen ? languageInstance.GetText("IDS_CMS_COLOR_GREEN") + ", " : "";
            sUpColor += personData.isUpBlue ? languageInstance.GetText("IDS_CMS_COLOR_BLUE") + ", " : "";
            sUpColor += personData.isUpPurple ? languageInstance.GetText("IDS_CMS_COLOR_PURPLE") + ", " : "";
            if (sUpColor.Length > 2)
            {
                sUpColor = sUpColor.Remove(sUpColor.Length - 2);
            }
            else
            {
                sUpColor = "-";
            }
            ResultProperty resultProperty3 = new ResultProperty(languageInstance.GetText("IDS_CMS_COLOR_COLOR"), sUpColor);
            resultProperties.Add(resultProperty3);

            // Bottom length and bottom colour use the same rules as the top, with the bottom
            // flags.
            string sLowLongShort = personData.isLowLong ? languageInstance.GetText("IDS_CMS_CLOTH_LONG") : personData.isLowShort ? languageInstance.GetText("IDS_CMS_CLOTH_SHORT") : "-";
            ResultProperty resultProperty4 = new ResultProperty(languageInstance.GetText("IDS_CMS_CLOTH_BOTTOM"), sLowLongShort);
            resultProperties.Add(resultProperty4);

            string sLowColor = "";
            sLowColor += personData.isLowBlack ? languageInstance.GetText("IDS_CMS_COLOR_BLACK") + ", " : "";
            sLowColor += personData.isLowGray ? languageInstance.GetText("IDS_CMS_COLOR_GRAY") + ", " : "";
            sLowColor += personData.isLowWhite ? languageInstance.GetText("IDS_CMS_COLOR_WHITE") + ", " : "";
            sLowColor += personData.isLowRed ? languageInstance.GetText("IDS_CMS_COLOR_RED") + ", " : "";
            sLowColor += personData.isLowOrange ? languageInstance.GetText("IDS_CMS_COLOR_ORANGE") + ", " : "";
            sLowColor += personData.isLowYellow ? languageInstance.GetText("IDS_CMS_COLOR_YELLOW") + ", " : "";
            sLowColor += personData.isLowGreen ? languageInstance.GetText("IDS_CMS_COLOR_GREEN") + ", " : "";
            sLowColor += personData.isLowBlue ? languageInstance.GetText("IDS_CMS_COLOR_BLUE") + ", " : "";
            sLowColor += personData.isLowPurple ? languageInstance.GetText("IDS_CMS_COLOR_PURPLE") + ", " : "";
            if (sLowColor.Length > 2)
            {
                sLowColor = sLowColor.Remove(sLowColor.Length - 2);
            }
            else
            {
                sLowColor = "-";
            }
            ResultProperty resultProperty5 = new ResultProperty(languageInstance.GetText("IDS_CMS_COLOR_COLOR"), sLowColor);
            resultProperties.Add(resultProperty5);

            // Hat and bag yield an empty string when neither flag is set, so they can be left out.
            // When both are present they are joined with " , ", and when neither is present the
            // accessory shows a dash.
            string sHat = personData.isHat ? languageInstance.GetText("IDS_CMS_HAT") : personData.isNoHat ? languageInstance.GetText("IDS_CMS_NO_HAT") : "";
            string sBag = personData.isBag ? languageInstance.GetText("IDS_CMS_BAG") : personData.isNoBag ? languageInstance.GetText("IDS_CMS_NO_BAG") : "";
            string sAccessory = "";
            if (sHat != "")
            {
                sAccessory += sHat;
            }

            if (sBag != "")
            {
                if (sAccessory != "")
                {
                    sAccessory += " , ";
                }
                sAccessory += sBag;
            }

            if (sAccessory == "")
            {
                sAccessory = "-";
            }
            ResultProperty resultProperty6 = new ResultProperty(languageInstance.GetText("IDS_CMS_ACCESSORY"), sAccessory);
            resultProperties.Add(resultProperty6);

            // Likelihood is stored in tenths and shown divided by 10; for example 875 is shown as
            // 87.5. Formatting uses the current culture.
            float likelihood = personData.Likelihood / 10f;
            ResultProperty resultProperty7 = new ResultProperty("Likelihood", likelihood.ToString());
            resultProperties.Add(resultProperty7);

            return Task.FromResult<ICollection<ResultProperty>>(resultProperties);
        }
    }
}
