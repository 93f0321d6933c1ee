/*
 * Tests the flow where a client admin asks for a new user through IxdaTor's Solicitacao endpoints
 * and an agility admin later approves or rejects that request. Solicitar posts a fresh request
 * under a random logon and returns the logon, the created user id and the ticket id that later
 * assertions need. Inativos reads the pending user ids visible to a given login. The tests check
 * the resulting user and ticket records through LerGlpi, and logins through Token, on the shared
 * Servidores fixture.
 */
using System.Net;
using System.Text.Json;
using Xunit;
using static Testes.Servidores;

namespace Testes
{
    [Collection("Servidores")]
    public class SolicitacaoTestes
    {
        private readonly Servidores _servidores;

        public SolicitacaoTestes(Servidores servidores) => _servidores = servidores;

        /// <summary>
        /// Builds the request body with matching senha and senha2. telefone2 defaults to null;
        /// passing the celular value as telefone2 gives the duplicate-phone case in the rejection
        /// test.
        /// </summary>
        private static object Solicitado(string logon, int entidadeId = 3, string telefone2 = null) => new
        {
            logon, senha = "s3nha", senha2 = "s3nha", primeiroNome = "Pendente", sobrenome = "Silva", email = logon + "@exemplo.com.br",
            telefone = "1133334444", telefone2, celular = "11911112222", tituloUsuarioId = 2, perfilId = 5, entidadeId
        };

        private async Task<(string logon, int usuarioId, int chamadoId)> Solicitar()
        {
            // An eight-character suffix taken from a new Guid lets each call, even two in one
            // test, create a logon that no earlier run has used.
            var logon = "pendente." + Guid.NewGuid().ToString("N")[..8];
            var retorno = await _servidores.Ler(HttpMethod.Post, IxdaTor + "Solicitacao/CadastrarUsuarioInativo", "cliente.adm", Solicitado(logon));
            // The response carries the new user's id as userGlpiId and the approval ticket's id as
            // glpiChamadoId.
            return (logon, retorno.GetProperty("userGlpiId").GetInt32(), retorno.GetProperty("glpiChamadoId").GetInt32());
        }

        private async Task<List<int>> Inativos(string login) =>
            (await _servidores.Ler(HttpMethod.Get, IxdaTor + "Solicitacao/UsuariosInativos", login)).EnumerateArray().Select(x => x.GetProperty("id").GetInt32()).ToList();

        [Fact]
        public async Task CadastrarUsuarioInativo_CriaUsuarioInativoEChamadoDeAprovacao()
        {
            var (logon, usuarioId, chamadoId) = await Solicitar();

            var usuario = await _servidores.LerGlpi($"User/{usuarioId}");
            Assert.Equal(0, usuario.GetProperty("is_active").GetInt32());
            Assert.StartsWith("Solicitação de cadastro feita pelo cliente.adm", usuario.GetProperty("comment").GetString());
            // While the user is still inactive, obtaining a token with the chosen password is
            // expected to yield null.
            Assert.Null(await _servidores.Token(logon, "s3nha"));
            // The ticket name must mention the user id in the exact form "(id - N)".
            Assert.Contains($"(id - {usuarioId})", (await _servidores.LerGlpi($"Ticket/{chamadoId}")).GetProperty("name").GetString());
        }

        [Fact]
        public async Task CadastrarUsuarioInativo_RecusaOutraEntidadeECelularRepetido()
        {
            var url = IxdaTor + "Solicitacao/CadastrarUsuarioInativo";
            // cliente.adm asking for a user in entidade 4 is expected to get 409, and a telefone2
            // equal to celular is expected to get 422.
            Assert.Equal(HttpStatusCode.Conflict, await _servidores.Status(HttpMethod.Post, url, "cliente.adm", Solicitado("outra.entidade", entidadeId: 4)));
            Assert.Equal(HttpStatusCode.UnprocessableEntity, await _servidores.Status(HttpMethod.Post, url, "cliente.adm", Solicitado("celular.repetido", telefone2: "11911112222")));
        }

        [Fact]
        public async Task UsuariosInativos_AgilityAdmVeOsDasEntidadesAbaixo()
        {
            var (_, usuarioId, _) = await Solicitar();

            Assert.Contains(usuarioId, await Inativos("agility.adm"));
            // Intersecting with {5, usuarioId} must leave only usuarioId, so cliente.adm sees the
            // new request but not user 5.
            Assert.Equal(new[] { usuarioId }, (await Inativos("cliente.adm")).Intersect(new[] { 5, usuarioId }));
            Assert.DoesNotContain(usuarioId, await Inativos("clienteb.adm"));
        }

        [Fact]
        public async Task Resposta_AtivaOuExcluiEFechaOChamado()
        {
            // Two separate requests let the approve path and the reject path be checked side by
            // side.
            var aprovado = await Solicitar();
            var recusado = await Solicitar();

            await _servidores.Ler(HttpMethod.Put, IxdaTor + $"Solicitacao/{aprovado.usuarioId}/Resposta/true", "agility.adm");
            await _servidores.Ler(HttpMethod.Put, IxdaTor + $"Solicitacao/{recusado.usuarioId}/Resposta/false", "agility.adm");

            Assert.NotNull(await _servidores.Token(aprovado.logon, "s3nha"));
            Assert.DoesNotContain(recusado.usuarioId, await Inativos("agility.adm"));
            // The rejected user must have is_deleted set to 1, and both tickets must end with
            // status 6.
            Assert.Equal(1, (await _servidores.LerGlpi($"User/{recusado.usuarioId}")).GetProperty("is_deleted").GetInt32());
            Assert.Equal(6, (await _servidores.LerGlpi($"Ticket/{aprovado.chamadoId}")).GetProperty("status").GetInt32());
            Assert.Equal(6, (await _servidores.LerGlpi($"Ticket/{recusado.chamadoId}")).GetProperty("status").GetInt32());
        }

        [Fact]
        public async Task Resposta_RecusaUsuarioSemSolicitacaoEAtivaMesmoSemChamado()
        {
            // User 6 has no pending request, so answering it is expected to return 404.
            Assert.Equal(HttpStatusCode.NotFound, await _servidores.Status(HttpMethod.Put, IxdaTor + "Solicitacao/6/Resposta/true", "agility.adm"));

            var (logon, usuarioId, chamadoId) = await Solicitar();
            // Renaming the ticket removes the "(id - N)" marker from its name, yet the approval
            // below must still activate the user.
            await _servidores.LerGlpi($"Ticket/{chamadoId}", HttpMethod.Put, new { name = "Cadastro renomeado no GLPI" });
            await _servidores.Ler(HttpMethod.Put, IxdaTor + $"Solicitacao/{usuarioId}/Resposta/true", "agility.adm");
            Assert.NotNull(await _servidores.Token(logon, "s3nha"));
        }
    }
}
