using Newtonsoft.Json;

namespace Domain.Responses.Glpi
{
    public class EmailGlpiResponse
    {
        public int Id { get; set; }
        public string Email { get; set; }
        [JsonProperty("is_default")] public bool Padrao { get; set; }
        [JsonProperty("users_id")] public int UsuarioId { get; set; }
    }
}
