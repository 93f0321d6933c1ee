using Newtonsoft.Json;

namespace Domain.Responses.Glpi
{
    public class EntidadeGlpiResponse
    {
        public int Id { get; set; }
        [JsonProperty("name")] public string Nome { get; set; }
        [JsonProperty("entities_id")] public int? EntidadePaiId { get; set; }
    }
}
