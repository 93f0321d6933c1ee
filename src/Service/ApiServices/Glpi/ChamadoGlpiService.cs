using Domain.DefaultsValues;
using Domain.Requests.Glpi;
using Domain.Responses.Glpi;
using Newtonsoft.Json.Linq;

namespace Service.ApiServices.Glpi
{
    public class ChamadoGlpiService
    {
        public Task<ChamadoGlpiResponse> CadastrarChamado(ChamadoGlpiRequest request, string token) => ClienteGlpi.Cadastrar<ChamadoGlpiResponse>("Ticket", request, token);

        public Task<bool> AlterarStatusChamado(AlterarStatusChamadoGlpiRequest request, string token) => ClienteGlpi.Alterar("Ticket", request.id, request, token);

        public Task<ChamadoGlpiResponse> BuscarChamadosSimplesPorId(int id, string token) => ClienteGlpi.Buscar<ChamadoGlpiResponse>($"Ticket/{id}", token);

        public async Task<List<ChamadoGlpiResponse>> ListarChamados(string entidade, string token)
        {
            var idsEntidades = await new EntidadeGlpiService().ListarIdsEntidadeEFilhas(entidade, token);
            return (await ListarChamadosComRequerente(token)).Where(x => idsEntidades.Contains(x.EntidadeId)).ToList();
        }

        public async Task<List<ChamadoGlpiResponse>> ListarChamadosPorUsuario(int usuarioId, string token)
        {
            var idsChamados = (await ClienteGlpi.Listar<JObject>($"User/{usuarioId}/Ticket_User/", token))
                .Where(x => (int)x["type"] == 1).Select(x => (int)x["tickets_id"]).ToList();
            return (await ListarChamadosComRequerente(token)).Where(x => idsChamados.Contains(x.Id)).ToList();
        }

        public object GerarListaRetornoChamado(List<ChamadoGlpiResponse> chamados) => chamados.Select(x => new
        {
            x.Id,
            x.Titulo,
            x.Descricao,
            Status = StatusChamadoGlpiDefaultValue.PegarValor(x.Status),
            x.Tipo,
            UsuarioRequerenteId = x.UsuarioRequerente.Id,
            x.Data
        });

        private async Task<List<ChamadoGlpiResponse>> ListarChamadosComRequerente(string token)
        {
            var chamados = await ClienteGlpi.Listar<ChamadoGlpiResponse>("Ticket/", token);
            var requerentes = (await ClienteGlpi.Listar<JObject>("Ticket_User/", token)).Where(x => (int)x["type"] == 1).ToList();
            chamados.ForEach(x => x.UsuarioRequerente = new UsuarioGlpiResponse
            {
                Id = (int?)requerentes.FirstOrDefault(r => (int)r["tickets_id"] == x.Id)?["users_id"] ?? 0
            });
            return chamados;
        }
    }
}
