namespace Domain.Requests.Glpi
{
    public record AcompanhamentoChamadoGlpiRequest(string content, int items_id, int users_id, int requesttypes_id)
    {
        public string itemtype => "Ticket";
    }
}
