using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Xunit;

namespace Testes
{
    [CollectionDefinition("Servidores")]
    public class ColecaoServidores : ICollectionFixture<Servidores> { }

    // Sobe o stand-in do GLPI e as duas APIs, como no README, a partir das saídas já compiladas.
    public class Servidores : IDisposable
    {
        public const string NorlaRel = "http://127.0.0.1:5101/api/", IxdaTor = "http://127.0.0.1:5102/api/", Glpi = "http://127.0.0.1:5180/";
        private readonly HttpClient _http = new HttpClient();
        private readonly List<Process> _processos = new List<Process>();

        public Servidores()
        {
            var raiz = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(raiz, "NorlaRel.slnx")))
                raiz = Path.GetDirectoryName(raiz);
            var saida = Path.GetRelativePath(Path.Combine(raiz, "tests", "Testes"), AppContext.BaseDirectory);
            foreach (var (pasta, nome, url) in new[] { ("stubs/Glpi", "Glpi", Glpi), ("src/NorlaRel", "NorlaRel", NorlaRel), ("src/IxdaTor/Api", "IxdaTor.Api", IxdaTor) })
            {
                var inicio = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.Combine(raiz, pasta) };
                foreach (var argumento in new[] { Path.Combine(saida, nome + ".dll"), "--urls", url.Replace("api/", ""),
                                                  "--Glpi:Url", Glpi + "apirest.php", "--Logging:LogLevel:Default", "Warning" })
                    inicio.ArgumentList.Add(argumento);
                _processos.Add(Process.Start(inicio));
                for (int tentativa = 0; ; tentativa++)
                {
                    try { _http.GetAsync(url).Wait(); break; }
                    catch (AggregateException) when (tentativa < 120) { Thread.Sleep(500); }
                }
            }
        }

        public async Task<string> Token(string login, string senha = "senha123")
        {
            var resposta = await _http.PostAsJsonAsync(Glpi + "token", new { login, senha });
            return resposta.IsSuccessStatusCode ? (await resposta.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString() : null;
        }

        public async Task<HttpResponseMessage> Enviar(HttpMethod metodo, string url, string login, object corpo = null)
        {
            var requisicao = new HttpRequestMessage(metodo, url) { Content = corpo == null ? null : JsonContent.Create(corpo) };
            if (login != null)
                requisicao.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await Token(login));
            return await _http.SendAsync(requisicao);
        }

        public async Task<HttpStatusCode> Status(HttpMethod metodo, string url, string login, object corpo = null) =>
            (await Enviar(metodo, url, login, corpo)).StatusCode;

        public async Task<JsonElement> Ler(HttpMethod metodo, string url, string login, object corpo = null)
        {
            var resposta = await Enviar(metodo, url, login, corpo);
            Assert.True(resposta.IsSuccessStatusCode, await resposta.Content.ReadAsStringAsync());
            return await resposta.Content.ReadFromJsonAsync<JsonElement>();
        }

        // O que o GLPI guarda, lido ou alterado com a conta de serviço.
        public async Task<JsonElement> LerGlpi(string caminho, HttpMethod metodo = null, object input = null)
        {
            var sessao = new HttpRequestMessage(HttpMethod.Get, Glpi + "apirest.php/initSession");
            sessao.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("glpi-api:senha-servico")));
            var token = (await (await _http.SendAsync(sessao)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("session_token").GetString();
            var requisicao = new HttpRequestMessage(metodo ?? HttpMethod.Get, Glpi + "apirest.php/" + caminho) { Content = input == null ? null : JsonContent.Create(new { input }) };
            requisicao.Headers.Add("Session-Token", token);
            return await (await _http.SendAsync(requisicao)).Content.ReadFromJsonAsync<JsonElement>();
        }

        public void Dispose() => _processos.ForEach(x => x.Kill(true));
    }
}
