using Domain.Requests.Glpi;
using Domain.Responses.Glpi;
using Newtonsoft.Json.Linq;

namespace Service.ApiServices.Glpi
{
    public class UsuarioGlpiService
    {
        public async Task<UsuarioGlpiResponse> CadastrarUsuario(UsuarioGlpiRequest request, string email, string token)
        {
            var usuario = await ClienteGlpi.Cadastrar<UsuarioGlpiResponse>("User", request, token);
            await ClienteGlpi.Cadastrar<JObject>("UserEmail", new { users_id = usuario.Id, email, is_default = 1 }, token);
            return usuario;
        }

        public Task<bool> EditarUsuario(EditarUsuarioGlpiRequest request, string token) => ClienteGlpi.Alterar("User", request.id, request, token);

        public async Task<bool> EditarUsuarioComEmail(EditarUsuarioGlpiRequest request, EditarEmailGlpiRequest emailRequest, string token) =>
            await EditarUsuario(request, token) && await ClienteGlpi.Alterar("UserEmail", emailRequest.id, emailRequest, token);

        public async Task<List<UsuarioGlpiResponse>> ListarUsuarios(string entidade, string token)
        {
            var idsEntidades = await new EntidadeGlpiService().ListarIdsEntidadeEFilhas(entidade, token);
            var usuarios = (await ClienteGlpi.Listar<UsuarioGlpiResponse>("User/", token)).Where(x => idsEntidades.Contains(x.EntidadeId)).ToList();
            var emails = await ClienteGlpi.Listar<EmailGlpiResponse>("UserEmail/", token);
            usuarios.ForEach(x => x.Emails = emails.Where(e => e.UsuarioId == x.Id).ToList());
            return usuarios;
        }

        public async Task<UsuarioGlpiResponse> BuscarPorId(int id, string token)
        {
            var usuario = await ClienteGlpi.Buscar<UsuarioGlpiResponse>($"User/{id}", token);
            usuario.Emails = await ClienteGlpi.Listar<EmailGlpiResponse>($"User/{id}/UserEmail/", token);
            usuario.Entidade = await ClienteGlpi.Buscar<EntidadeGlpiResponse>($"Entity/{usuario.EntidadeId}", token);
            usuario.Perfil = await ClienteGlpi.Buscar<PerfilGlpiResponse>($"Profile/{usuario.PerfilId}", token);
            usuario.TituloUsuario = await ClienteGlpi.Buscar<TituloUsuarioGlpiResponse>($"UserTitle/{usuario.TituloUsuarioId}", token);
            return usuario;
        }

        public object GerarListaRetornoUsarios(List<UsuarioGlpiResponse> usuarios) => usuarios.Select(x => new
        {
            x.Id,
            x.Logon,
            x.PrimeiroNome,
            x.Sobrenome,
            x.Ativo,
            x.Telefone,
            x.Telefone2,
            x.Celular,
            x.Descricao,
            Emails = x.Emails.Select(e => new { e.Id, e.Email, e.Padrao })
        });
    }
}
