namespace Domain.Requests.Glpi
{
    public record ChamadoGlpiRequest(string name, int type, int requesttypes_id, int _users_id_requester, string content);
}
