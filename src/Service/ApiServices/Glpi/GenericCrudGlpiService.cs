namespace Service.ApiServices.Glpi
{
    public class GenericCrudGlpiService<T>
    {
        public async Task<T> BuscarPorId(int id, string itemtype) => await ClienteGlpi.Buscar<T>($"{itemtype}/{id}", await ClienteGlpi.AbrirSessao());

        public async Task<List<T>> Listar(string itemtype) => await ClienteGlpi.Listar<T>(itemtype + "/", await ClienteGlpi.AbrirSessao());
    }
}
