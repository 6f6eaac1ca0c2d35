/*
 * JSON-mapped item config that pairs a product id with a prop id. The Preserve attributes keep the
 * type and its properties from being stripped by Unity's linker.
 */
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace BraroNia.Services.Accounts.Features
{
    [System.Serializable]
    [Preserve]
    public class GenericItemConfig
    {
        /// <summary>
        /// 物品ID
        /// </summary>
        [Preserve]
        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [Preserve]
        [JsonProperty("propId")]
        public string PropId { get; set; }
    }
}
