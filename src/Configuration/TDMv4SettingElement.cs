/*
 * Maps one key/value element of the settings collection. The key marks the element within the
 * collection.
 */
using System.Configuration;

namespace IXVANOR.Cam.DataService.ALTABEX.Configuration
{
    /// <summary>
    /// One engine setting.
    /// </summary>
    public class TDMv4SettingElement : ConfigurationElement
    {
        /// <summary>
        /// IsRequired makes loading fail when an element has no key.
        /// </summary>
        [ConfigurationProperty("key", IsKey = true, IsRequired = true)]
        public string Key
        {
            get { return (string)this["key"]; }
        }

        [ConfigurationProperty("value")]
        public string Value
        {
            get { return (string)this["value"]; }
        }
    }
}
