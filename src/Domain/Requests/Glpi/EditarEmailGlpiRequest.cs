namespace Domain.Requests.Glpi
{
    public record EditarEmailGlpiRequest(int id, string email);
}
