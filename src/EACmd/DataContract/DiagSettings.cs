/*
 * Diagnostics data plus two JSON flags, is_upload and show_in_folder, on top of the DiagData
 * fields.
 */
using MBEADomain;
using Newtonsoft.Json;

namespace EACmd.DataContract
{
    public class DiagSettings : DiagData
    {
        [JsonProperty(PropertyName = "is_upload")]
        public bool IsUpload { get; set; }

        [JsonProperty(PropertyName = "show_in_folder")]
        public bool ShowInFolder { get; set; }
    }
}
