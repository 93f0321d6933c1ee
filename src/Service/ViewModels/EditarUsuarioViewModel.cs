namespace Service.ViewModels
{
    public class EditarUsuarioViewModel
    {
        public int? IdUsuario { get; set; }
        public string Telefone1 { get; set; }
        public string Telefone2 { get; set; }
        public string Celular { get; set; }
        public int? IdEmail { get; set; }
        public string Email { get; set; }
    }
}
