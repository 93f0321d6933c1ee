using System.Net;
using System.Text.Json;
using Xunit;
using static Testes.Servidores;

namespace Testes
{
    [Collection("Servidores")]
    public class ChamadoTestes
    {
        private readonly Servidores _servidores;

        public ChamadoTestes(Servidores servidores) => _servidores = servidores;

        private async Task<List<int>> IdsChamados(string rota, string login) =>
            (await _servidores.Ler(HttpMethod.Get, NorlaRel + rota, login)).EnumerateArray().Select(x => x.GetProperty("id").GetInt32()).ToList();

        [Fact]
        public async Task AbrirChamado_GravaOChamadoComSeuRequerente()
        {
            var retorno = await _servidores.Ler(HttpMethod.Post, NorlaRel + "Chamado", "cliente.adm",
                new { titulo = "Sem acesso", tipoId = 1, usuarioRequerenteId = 6, descricao = "Não entra" });
            var id = retorno.GetProperty("glpiId").GetInt32();

            var chamado = await _servidores.LerGlpi($"Ticket/{id}");
            Assert.Equal("Sem acesso", chamado.GetProperty("name").GetString());
            Assert.Equal(3, chamado.GetProperty("requesttypes_id").GetInt32());
            var requerente = Assert.Single((await _servidores.LerGlpi($"Ticket/{id}/Ticket_User/")).EnumerateArray());
            Assert.Equal(6, requerente.GetProperty("users_id").GetInt32());
        }

        [Fact]
        public async Task ReabrirChamado_SolucionadoGanhaAcompanhamentoEStatus3()
        {
            await _servidores.Ler(HttpMethod.Post, NorlaRel + "Chamado/Reabrir", "cliente.leitura", new { chamadoId = 1, descricao = "Voltou a falhar" });

            Assert.Equal(3, (await _servidores.LerGlpi("Ticket/1")).GetProperty("status").GetInt32());
            Assert.Contains((await _servidores.LerGlpi("ITILFollowup/")).EnumerateArray(),
                x => x.GetProperty("items_id").GetInt32() == 1 && x.GetProperty("content").GetString() == "Voltou a falhar");
        }

        [Fact]
        public async Task ReabrirChamado_NaoSolucionadoOuInexistenteERecusado()
        {
            Assert.Equal(HttpStatusCode.BadRequest, await _servidores.Status(HttpMethod.Post, NorlaRel + "Chamado/Reabrir", "cliente.adm", new { chamadoId = 2, descricao = "x" }));
            Assert.Equal(HttpStatusCode.NotFound, await _servidores.Status(HttpMethod.Post, NorlaRel + "Chamado/Reabrir", "cliente.adm", new { chamadoId = 999, descricao = "x" }));
        }

        [Fact]
        public async Task ListarChamados_TrazOsDaEntidadeEDasFilhas()
        {
            var agility = await IdsChamados("Chamado", "agility.adm");
            Assert.Contains(2, agility);
            Assert.Contains(3, agility);
            Assert.Contains(4, agility);

            var clienteA = await IdsChamados("Chamado", "cliente.adm");
            Assert.Contains(2, clienteA);
            Assert.DoesNotContain(3, clienteA);
            Assert.DoesNotContain(4, clienteA);
        }

        [Fact]
        public async Task ListarChamados_LeituraVeSoOsQueRequereu()
        {
            var chamados = (await _servidores.Ler(HttpMethod.Get, NorlaRel + "Chamado", "cliente.leitura")).EnumerateArray().ToList();
            Assert.NotEmpty(chamados);
            Assert.All(chamados, x => Assert.Equal(6, x.GetProperty("usuarioRequerenteId").GetInt32()));

            Assert.Contains((await _servidores.Ler(HttpMethod.Get, NorlaRel + "Chamado", "cliente.leitura.all")).EnumerateArray(),
                x => x.GetProperty("id").GetInt32() == 2 && x.GetProperty("usuarioRequerenteId").GetInt32() == 5);
        }

        [Fact]
        public async Task ListarChamadosPorUsuario_SoDentroDaEntidadeDoChamador()
        {
            var chamado = Assert.Single((await _servidores.Ler(HttpMethod.Get, NorlaRel + "Chamado/Usuario/8", "agility.adm")).EnumerateArray());
            Assert.Equal(3, chamado.GetProperty("id").GetInt32());
            Assert.Equal("Processando (atribuído)", chamado.GetProperty("status").GetString());

            Assert.Empty(await IdsChamados("Chamado/Usuario/8", "cliente.adm"));
            Assert.Empty(await IdsChamados("Chamado/Usuario/3", "agility.adm"));
        }
    }
}
