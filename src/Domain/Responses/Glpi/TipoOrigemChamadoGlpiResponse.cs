using Newtonsoft.Json;

namespace Domain.Responses.Glpi
{
    public class TipoOrigemChamadoGlpiResponse
    {
        public int Id { get; set; }
        [JsonProperty("name")] public string Nome { get; set; }
    }
}
