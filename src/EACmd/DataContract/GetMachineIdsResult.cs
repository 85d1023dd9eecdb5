/*
 * JSON shape holding three identifier strings: account_id, machine_id and nebula_machine_id, each
 * mapped to a property by its JsonProperty name.
 */
using Newtonsoft.Json;

namespace EACmd.DataContract
{
    public class GetMachineIdsResult
    {
        [JsonProperty(PropertyName = "account_id")]
        public string AccountId { get; set; }

        [JsonProperty(PropertyName = "machine_id")]
        public string MachineId { get; set; }

        [JsonProperty(PropertyName = "nebula_machine_id")]
        public string NebulaMachineId { get; set; }
    }
}
