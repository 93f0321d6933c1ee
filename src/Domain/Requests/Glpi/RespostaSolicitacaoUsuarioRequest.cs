namespace Domain.Requests.Glpi
{
    public record RespostaSolicitacaoUsuarioRequest(int is_active, int is_deleted);
}
