using Newtonsoft.Json;

namespace Domain.Responses.Glpi
{
    public class ChamadoGlpiResponse
    {
        public int Id { get; set; }
        [JsonProperty("name")] public string Titulo { get; set; }
        [JsonProperty("content")] public string Descricao { get; set; }
        public int Status { get; set; }
        [JsonProperty("type")] public int Tipo { get; set; }
        [JsonProperty("entities_id")] public int EntidadeId { get; set; }
        [JsonProperty("date")] public string Data { get; set; }
        public UsuarioGlpiResponse UsuarioRequerente { get; set; }
    }
}
