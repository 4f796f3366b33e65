using System.Configuration;

namespace IXVANOR.Cam.DataService.ALTABEX.Configuration
{
    /// <summary>
    /// The engine settings of the "altabex" section, added as &lt;add key="..." value="..." /&gt;.
    /// </summary>
    public class TDMv4SettingElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new TDMv4SettingElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((TDMv4SettingElement)element).Key;
        }
    }
}
