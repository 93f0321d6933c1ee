using Newtonsoft.Json;

namespace Domain.Responses.Glpi
{
    public class PerfilGlpiResponse
    {
        public int Id { get; set; }
        [JsonProperty("name")] public string Descricao { get; set; }
    }
}
