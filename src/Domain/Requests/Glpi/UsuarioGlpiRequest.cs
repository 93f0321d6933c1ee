namespace Domain.Requests.Glpi
{
    public record UsuarioGlpiRequest(string name, string password, string password2, string firstname, string realname,
                                     string phone, string phone2, string mobile, int usertitles_id, int profiles_id, int entities_id)
    {
        public virtual int is_active => 1;
    }
}
