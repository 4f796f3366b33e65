using System.Configuration;

namespace IXVANOR.Cam.DataService.ALTABEX.Configuration
{
    /// <summary>
    /// A system id, as &lt;masterSystem value="MLCAM" /&gt;.
    /// </summary>
    public class TDMv4SystemElement : ConfigurationElement
    {
        [ConfigurationProperty("value")]
        public string Value
        {
            get { return (string)this["value"]; }
        }
    }
}
