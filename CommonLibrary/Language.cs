using System.Globalization;
using System.Resources;

namespace CommonLibrary
{
    /// <summary>
    /// The texts shown to the user, by IDS_CMS_* id, read from the Language string table for the
    /// culture set. InitLanguage must run before GetText.
    /// </summary>
    public class Language
    {
        private static readonly Language instance = new Language();

        private ResourceManager resourceManager;
        private CultureInfo culture = CultureInfo.CurrentUICulture;

        public static Language GetInstance()
        {
            return instance;
        }

        public void InitLanguage()
        {
            if (resourceManager == null)
            {
                resourceManager = new ResourceManager("CommonLibrary.Language", typeof(Language).Assembly);
            }
        }

        public void SetLanguage(CultureInfo cultureInfo)
        {
            culture = cultureInfo;
        }

        /// <summary>
        /// An id missing from the table is returned as it is.
        /// </summary>
        public string GetText(string id)
        {
            return resourceManager.GetString(id, culture) ?? id;
        }
    }
}
