using Domain.Responses.Glpi;

namespace Service.ApiServices.Glpi
{
    public class EmailGlpiService
    {
        public Task<EmailGlpiResponse> BuscarPorId(int id, string token) => ClienteGlpi.Buscar<EmailGlpiResponse>($"UserEmail/{id}", token);
    }
}
