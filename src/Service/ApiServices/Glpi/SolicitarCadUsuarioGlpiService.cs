using Domain.Requests.Glpi;
using Domain.Responses.Glpi;

namespace Service.ApiServices.Glpi
{
    public class SolicitarCadUsuarioGlpiService
    {
        private readonly UsuarioGlpiService _usuarioGlpiService = new UsuarioGlpiService();

        public Task<UsuarioGlpiResponse> CadastrarUsuarioSolicitado(SolicitarCadUsuarioGlpiRequest request, string email, string token) =>
            _usuarioGlpiService.CadastrarUsuario(request, email, token);

        public async Task<List<UsuarioGlpiResponse>> ListarUsuariosInativos(string entidade, string token) =>
            (await _usuarioGlpiService.ListarUsuarios(entidade, token)).Where(x => !x.Ativo).ToList();

        public Task<bool> AtivarDeletarUsuario(RespostaSolicitacaoUsuarioRequest request, int userId, string token) =>
            ClienteGlpi.Alterar("User", userId, request, token);
    }
}
