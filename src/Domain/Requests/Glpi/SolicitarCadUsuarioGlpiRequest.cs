namespace Domain.Requests.Glpi
{
    public record SolicitarCadUsuarioGlpiRequest(string comment, string name, string password, string password2, string firstname, string realname,
                                                 string phone, string phone2, string mobile, int usertitles_id, int profiles_id, int entities_id)
        : UsuarioGlpiRequest(name, password, password2, firstname, realname, phone, phone2, mobile, usertitles_id, profiles_id, entities_id)
    {
        public override int is_active => 0;
    }
}
