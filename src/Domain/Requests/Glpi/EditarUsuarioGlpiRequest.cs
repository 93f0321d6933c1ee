namespace Domain.Requests.Glpi
{
    public record EditarUsuarioGlpiRequest(int id, string phone, string phone2, string mobile);
}
