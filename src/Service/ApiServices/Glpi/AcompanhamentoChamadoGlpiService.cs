using Domain.Requests.Glpi;
using Newtonsoft.Json.Linq;

namespace Service.ApiServices.Glpi
{
    public class AcompanhamentoChamadoGlpiService
    {
        public Task<JObject> CadastrarAcompanhemento(AcompanhamentoChamadoGlpiRequest request, string token) => ClienteGlpi.Cadastrar<JObject>("ITILFollowup", request, token);
    }
}
