namespace Service.ViewModels
{
    public class UsuarioViewModel
    {
        public string Logon { get; set; }
        public string Senha { get; set; }
        public string Senha2 { get; set; }
        public string PrimeiroNome { get; set; }
        public string Sobrenome { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public string Telefone2 { get; set; }
        public string Celular { get; set; }
        public int? TituloUsuarioId { get; set; }
        public int? PerfilId { get; set; }
        public int? EntidadeId { get; set; }
    }
}
