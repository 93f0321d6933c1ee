using Newtonsoft.Json;

namespace Domain.Responses.Glpi
{
    public class UsuarioGlpiResponse
    {
        public int Id { get; set; }
        [JsonProperty("name")] public string Logon { get; set; }
        [JsonProperty("firstname")] public string PrimeiroNome { get; set; }
        [JsonProperty("realname")] public string Sobrenome { get; set; }
        [JsonProperty("is_active")] public bool Ativo { get; set; }
        [JsonProperty("phone")] public string Telefone { get; set; }
        [JsonProperty("phone2")] public string Telefone2 { get; set; }
        [JsonProperty("mobile")] public string Celular { get; set; }
        [JsonProperty("comment")] public string Descricao { get; set; }
        [JsonProperty("entities_id")] public int EntidadeId { get; set; }
        [JsonProperty("profiles_id")] public int PerfilId { get; set; }
        [JsonProperty("usertitles_id")] public int TituloUsuarioId { get; set; }
        public List<EmailGlpiResponse> Emails { get; set; }
        public EntidadeGlpiResponse Entidade { get; set; }
        public PerfilGlpiResponse Perfil { get; set; }
        public TituloUsuarioGlpiResponse TituloUsuario { get; set; }
    }
}
