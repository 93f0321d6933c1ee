/*
 * Tests the NorlaRel Usuario endpoints for creating, editing, listing and fetching users and for
 * the registration option lists, plus token and profile checks on both NorlaRel and IxdaTor. Many
 * assertions rely on fixed seed data in the Servidores fixture: user ids 6, 7 and 8, logons such
 * as cliente.adm, entity names and profile descriptions. Newly created users get random logons so
 * reruns do not conflict.
 */
using System.Net;
using System.Text.Json;
using Xunit;
using static Testes.Servidores;

namespace Testes
{
    [Collection("Servidores")]
    public class UsuarioTestes
    {
        private readonly Servidores _servidores;

        public UsuarioTestes(Servidores servidores) => _servidores = servidores;

        /// <summary>
        /// Looks the user up in the list visible to the given login rather than by id, so
        /// visibility is checked as well; Single fails the test if the id is missing or appears
        /// twice.
        /// </summary>
        private async Task<JsonElement> Usuario(int id, string login) =>
            (await _servidores.Ler(HttpMethod.Get, NorlaRel + "Usuario", login)).EnumerateArray().Single(x => x.GetProperty("id").GetInt32() == id);

        /// <summary>
        /// Defaults describe a valid user in entidade 3. Each rejection case overrides one
        /// argument, and celular stays null unless a case sets it.
        /// </summary>
        private static object NovoUsuario(string logon, int entidadeId = 3, int perfilId = 5, int tituloUsuarioId = 1, string celular = null) => new
        {
            logon, senha = "s3nha", senha2 = "s3nha", primeiroNome = "Nova", sobrenome = "Pessoa", email = logon + "@exemplo.com.br",
            telefone = "1133334444", celular, tituloUsuarioId, perfilId, entidadeId
        };

        [Fact]
        public async Task CadastrarUsuario_UsuarioAtivoListadoComEmail()
        {
            var logon = "nova." + Guid.NewGuid().ToString("N")[..8];
            // The creation response returns the new id as usuarioId.
            var id = (await _servidores.Ler(HttpMethod.Post, NorlaRel + "Usuario/CadastrarUsuario", "cliente.adm", NovoUsuario(logon))).GetProperty("usuarioId").GetInt32();

            var usuario = await Usuario(id, "cliente.adm");
            Assert.Equal(logon, usuario.GetProperty("logon").GetString());
            Assert.True(usuario.GetProperty("ativo").GetBoolean());
            // The email built from the logon must appear as the first entry of the emails array.
            Assert.Equal(logon + "@exemplo.com.br", usuario.GetProperty("emails")[0].GetProperty("email").GetString());
        }

        [Fact]
        public async Task CadastrarUsuario_RecusaDadosInvalidos()
        {
            var url = NorlaRel + "Usuario/CadastrarUsuario";
            // Each call changes one field. A celular equal to the telefone value is expected to
            // get 422, an unknown entidade, perfil or titulo (99) 404, and an existing logon 409.
            // x1 to x4 keep the logons distinct.
            Assert.Equal(HttpStatusCode.UnprocessableEntity, await _servidores.Status(HttpMethod.Post, url, "cliente.adm", NovoUsuario("x1", celular: "1133334444")));
            Assert.Equal(HttpStatusCode.NotFound, await _servidores.Status(HttpMethod.Post, url, "cliente.adm", NovoUsuario("x2", entidadeId: 99)));
            Assert.Equal(HttpStatusCode.NotFound, await _servidores.Status(HttpMethod.Post, url, "cliente.adm", NovoUsuario("x3", perfilId: 99)));
            Assert.Equal(HttpStatusCode.NotFound, await _servidores.Status(HttpMethod.Post, url, "cliente.adm", NovoUsuario("x4", tituloUsuarioId: 99)));
            Assert.Equal(HttpStatusCode.Conflict, await _servidores.Status(HttpMethod.Post, url, "cliente.adm", NovoUsuario("cliente.leitura")));
        }

        [Fact]
        public async Task Autorizacao_SemTokenOuComPerfilNaoPermitido()
        {
            // A null login means no token, which gives 401 on both services. cliente.leitura
            // creating a user and cliente.adm answering a request are expected to get 403.
            Assert.Equal(HttpStatusCode.Unauthorized, await _servidores.Status(HttpMethod.Get, NorlaRel + "Usuario", null));
            Assert.Equal(HttpStatusCode.Unauthorized, await _servidores.Status(HttpMethod.Get, IxdaTor + "Solicitacao/UsuariosInativos", null));
            Assert.Equal(HttpStatusCode.Forbidden, await _servidores.Status(HttpMethod.Post, NorlaRel + "Usuario/CadastrarUsuario", "cliente.leitura", NovoUsuario("x5")));
            Assert.Equal(HttpStatusCode.Forbidden, await _servidores.Status(HttpMethod.Put, IxdaTor + "Solicitacao/6/Resposta/true", "cliente.adm"));
        }

        [Fact]
        public async Task EditarUsuario_GravaSoOsCamposDadosEOEmail()
        {
            // Only celular and the email with id 6 are sent; the assertions below show that
            // omitted fields such as telefone keep their stored values.
            await _servidores.Ler(HttpMethod.Put, NorlaRel + "Usuario/EditarUsuario", "cliente.adm",
                new { idUsuario = 7, celular = "11987654321", idEmail = 6, email = "fabio@exemplo.com.br" });

            var usuario = await Usuario(7, "cliente.adm");
            Assert.Equal("11987654321", usuario.GetProperty("celular").GetString());
            // The seeded telefone must be unchanged because the edit did not send it.
            Assert.Equal("1130000007", usuario.GetProperty("telefone").GetString());
            Assert.Equal("fabio@exemplo.com.br", usuario.GetProperty("emails")[0].GetProperty("email").GetString());
        }

        [Fact]
        public async Task EditarUsuario_RecusaEmailIncompletoOuDeOutroUsuario()
        {
            var url = NorlaRel + "Usuario/EditarUsuario";
            // Sending idEmail without an email is expected to get 422. An email id that does not
            // belong to user 7 (5) is expected to get 404.
            Assert.Equal(HttpStatusCode.UnprocessableEntity, await _servidores.Status(HttpMethod.Put, url, "cliente.adm", new { idUsuario = 7, idEmail = 6 }));
            Assert.Equal(HttpStatusCode.NotFound, await _servidores.Status(HttpMethod.Put, url, "cliente.adm", new { idUsuario = 7, idEmail = 5, email = "a@b.com" }));
        }

        [Fact]
        public async Task ListarUsuarios_SoOsDaEntidadeDoChamador()
        {
            var ids = (await _servidores.Ler(HttpMethod.Get, NorlaRel + "Usuario", "clienteb.adm")).EnumerateArray().Select(x => x.GetProperty("id").GetInt32());
            // Assert.Equal compares the whole sequence, so clienteb.adm must see exactly user 8
            // and no one else.
            Assert.Equal(new[] { 8 }, ids);
        }

        [Fact]
        public async Task BuscarPorId_TrazEmailEntidadePerfilETitulo()
        {
            // cliente.leitura reads its own record, user 6, in which the email is nested under
            // idEmail and the entity, profile and title appear as names.
            var usuario = await _servidores.Ler(HttpMethod.Get, NorlaRel + "Usuario/6", "cliente.leitura");
            Assert.Equal("cliente.leitura", usuario.GetProperty("logon").GetString());
            Assert.Equal("cliente.leitura@exemplo.com.br", usuario.GetProperty("idEmail").GetProperty("email").GetString());
            Assert.Equal("Cliente A", usuario.GetProperty("nomeEntidade").GetString());
            Assert.Equal("Cliente-Leitura", usuario.GetProperty("nomePerfil").GetString());
            Assert.Equal("Analista", usuario.GetProperty("nomeTitulo").GetString());
        }

        [Fact]
        public async Task ListaInfosCadastro_AgilityAdmNaoCriaAdmins()
        {
            var infos = await _servidores.Ler(HttpMethod.Get, NorlaRel + "Usuario/ListaInfosCadastro", "agility.adm");
            // agility.adm sees four entities. The expected profile descriptions are exact and in
            // order, so any extra profile that agility.adm could create fails the test.
            Assert.Equal(4, infos.GetProperty("entidades").GetArrayLength());
            Assert.Equal(new[] { "Agility-Leitura", "Cliente-Adm", "Cliente-Leitura", "Cliente-Leitura-All" },
                infos.GetProperty("perfisCriarUsuario").EnumerateArray().Select(x => x.GetProperty("descricao").GetString()));
            // perfis holds the user titles Analista and Gerente, not the access profiles.
            Assert.Equal(new[] { "Analista", "Gerente" }, infos.GetProperty("perfis").EnumerateArray().Select(x => x.GetProperty("descricao").GetString()));
        }

        [Fact]
        public async Task ListaInfosCadastro_ClienteAdmVeSoSuaEntidade()
        {
            var infos = await _servidores.Ler(HttpMethod.Get, NorlaRel + "Usuario/ListaInfosCadastro", "cliente.adm");
            // Assert.Single fails unless cliente.adm gets exactly one entity, Cliente A.
            Assert.Equal("Cliente A", Assert.Single(infos.GetProperty("entidades").EnumerateArray()).GetProperty("nome").GetString());
            // cliente.adm may only create the two read profiles, so Cliente-Adm is left out of its
            // list.
            Assert.Equal(new[] { "Cliente-Leitura", "Cliente-Leitura-All" },
                infos.GetProperty("perfisCriarUsuario").EnumerateArray().Select(x => x.GetProperty("descricao").GetString()));
        }
    }
}
