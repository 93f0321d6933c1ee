namespace Service.ViewModels
{
    public class ReabrirChamadoViewModel
    {
        public int? ChamadoId { get; set; }
        public string Descricao { get; set; }
    }
}
