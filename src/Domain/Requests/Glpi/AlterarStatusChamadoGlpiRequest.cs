using Newtonsoft.Json;

namespace Domain.Requests.Glpi
{
    public record AlterarStatusChamadoGlpiRequest(int id, [property: JsonProperty("status")] int presenteDefinicao);
}
