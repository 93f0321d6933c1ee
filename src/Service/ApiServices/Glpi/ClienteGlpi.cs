using System.Net.Http.Headers;
using System.Text;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Service.ApiServices.Glpi
{
    public static class ClienteGlpi
    {
        private static readonly HttpClient _http = new HttpClient();
        private static readonly JsonSerializerSettings _configuracaoJson = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public static IConfiguration Configuracao { get; set; }

        public static async Task<string> AbrirSessao() => (await Enviar<JObject>(HttpMethod.Get, "initSession", null)).Value<string>("session_token");

        public static Task<T> Buscar<T>(string caminho, string token) => Enviar<T>(HttpMethod.Get, caminho, token);

        public static Task<List<T>> Listar<T>(string caminho, string token) => Enviar<List<T>>(HttpMethod.Get, caminho + "?range=0-9999", token);

        public static Task<T> Cadastrar<T>(string itemtype, object input, string token) => Enviar<T>(HttpMethod.Post, itemtype + "/", token, input);

        public static async Task<bool> Alterar(string itemtype, int id, object input, string token) =>
            (await Enviar<JArray>(HttpMethod.Put, $"{itemtype}/{id}", token, input))[0].Value<bool>(id.ToString());

        // Sem token de sessão, a chamada é o initSession com o usuário de serviço (Glpi:Login / Glpi:Senha).
        private static async Task<T> Enviar<T>(HttpMethod metodo, string caminho, string token, object input = null)
        {
            var requisicao = new HttpRequestMessage(metodo, $"{Configuracao["Url"]}/{caminho}");
            requisicao.Headers.Add("App-Token", Configuracao["AppToken"]);
            if (token != null)
                requisicao.Headers.Add("Session-Token", token);
            else
                requisicao.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Configuracao["Login"]}:{Configuracao["Senha"]}")));
            if (input != null)
                requisicao.Content = new StringContent(JsonConvert.SerializeObject(new { input }, _configuracaoJson), Encoding.UTF8, "application/json");

            var resposta = await _http.SendAsync(requisicao);
            var corpo = await resposta.Content.ReadAsStringAsync();
            if (!resposta.IsSuccessStatusCode)
                throw new Exception(JArray.Parse(corpo).Last.ToString());
            return JsonConvert.DeserializeObject<T>(corpo);
        }
    }
}
