namespace Domain.Requests.Glpi
{
    public record AlterarStatusChamadoGlpiRequest(int id, int status);
}
