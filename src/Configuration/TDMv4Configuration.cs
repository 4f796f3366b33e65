using System.Configuration;

namespace IXVANOR.Cam.DataService.ALTABEX.Configuration
{
    /// <summary>
    /// The "altabex" section of an executable's config file: the settings handed to the mapping
    /// engines and the systems mapped between.
    /// </summary>
    public class TDMv4Configuration : ConfigurationSection
    {
        [ConfigurationProperty("settings")]
        public TDMv4SettingElementCollection Settings
        {
            get { return (TDMv4SettingElementCollection)this["settings"]; }
        }

        [ConfigurationProperty("masterSystem")]
        public TDMv4SystemElement MasterSystem
        {
            get { return (TDMv4SystemElement)this["masterSystem"]; }
        }

        [ConfigurationProperty("targetSystem")]
        public TDMv4SystemElement TargetSystem
        {
            get { return (TDMv4SystemElement)this["targetSystem"]; }
        }

        [ConfigurationProperty("solidConverterSystem")]
        public TDMv4SystemElement SolidConverterSystem
        {
            get { return (TDMv4SystemElement)this["solidConverterSystem"]; }
        }
    }
}
