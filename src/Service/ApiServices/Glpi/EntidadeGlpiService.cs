using Domain.Responses.Glpi;

namespace Service.ApiServices.Glpi
{
    public class EntidadeGlpiService
    {
        public Task<List<EntidadeGlpiResponse>> ListarEntidades() => new GenericCrudGlpiService<EntidadeGlpiResponse>().Listar("Entity");

        public async Task<List<int>> ListarIdsEntidadeEFilhas(string entidade, string token)
        {
            var entidades = await ClienteGlpi.Listar<EntidadeGlpiResponse>("Entity/", token);
            var ids = entidades.Where(x => x.Nome == entidade).Select(x => x.Id).ToList();
            for (int i = 0; i < ids.Count; i++)
                ids.AddRange(entidades.Where(x => x.EntidadePaiId == ids[i]).Select(x => x.Id));
            return ids;
        }
    }
}
