using Domain.Responses.Glpi;

namespace Service.ApiServices.Glpi
{
    public class TipoOrigemChamadoGlpiService
    {
        public async Task<TipoOrigemChamadoGlpiResponse> BuscarCorrespondenteApi(string token) =>
            (await ClienteGlpi.Listar<TipoOrigemChamadoGlpiResponse>("RequestType/", token)).First(x => x.Nome == "Portal de Clientes");
    }
}
