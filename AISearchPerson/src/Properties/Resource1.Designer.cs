using AISearchPerson.Properties;
using System.Text;

namespace AISearchPerson.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal class Resource1
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resource1()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                bool flag = Resource1.resourceMan == null;
                if (flag)
                {
                    Resource1.resourceMan = new global::System.Resources.ResourceManager("AISearchPerson.Properties.Resource1", typeof(Resource1).Assembly);
                }
                return Resource1.resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return Resource1.resourceCulture;
            }
            set
            {
                Resource1.resourceCulture = value;
            }
        }

        internal static string BuildDateTxt
        {
            get
            {
                return Resource1.ResourceManager.GetString("BuildDateTxt", Resource1.resourceCulture);
            }
        }

        internal static global::System.Drawing.Icon icon_person
        {
            get
            {
                return (global::System.Drawing.Icon)Resource1.ResourceManager.GetObject("icon_person", Resource1.resourceCulture);
            }
        }
    }
}
