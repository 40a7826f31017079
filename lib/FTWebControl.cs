using System.Globalization;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace FTWebControl
{
    public static class ResourceManager
    {
        private static readonly XDocument xCultureNames = XDocument.Load(HttpRuntime.AppDomainAppPath + "App_Data/CultureNames.xml");

        /// <summary>
        /// The name for the current UI culture from App_Data/CultureNames.xml; the name itself when it has none.
        /// </summary>
        public static string GetCultureSpecificNames(string strName)
        {
            XElement xName = xCultureNames.Root.Elements("Name")
                .FirstOrDefault(x => (string)x.Attribute("culture") == CultureInfo.CurrentUICulture.Name && (string)x.Attribute("key") == strName);
            return xName == null ? strName : xName.Value;
        }
    }
}
