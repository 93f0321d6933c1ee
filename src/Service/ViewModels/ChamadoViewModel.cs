namespace Service.ViewModels
{
    public class ChamadoViewModel
    {
        public string Titulo { get; set; }
        public int? TipoId { get; set; }
        public int? UsuarioRequerenteId { get; set; }
        public string Descricao { get; set; }
    }
}
