using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belveza.Runtime.Wrappers.ECM.Flows
{
    /// <summary>
    /// A flow trigger as ELO Flows stores it in the configurations table (JSON, component "flows").
    /// </summary>
    public class FlowsTriggerClass
    {
        /// <summary>The trigger's JSON properties (id, flowId, clientInfo, ...) by name.</summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; } = new Dictionary<string, JToken>();

        public static FlowsTriggerClass FromJson(string json)
        {
            return JsonConvert.DeserializeObject<FlowsTriggerClass>(json);
        }
    }
}
