namespace Domain.DefaultsValues
{
    public static class StatusChamadoGlpiDefaultValue
    {
        public static string PegarValor(int status) => status switch
        {
            1 => "Novo",
            2 => "Processando (atribuído)",
            3 => "Processando (planejado)",
            4 => "Pendente",
            5 => "Solucionado",
            6 => "Fechado",
            _ => null
        };
    }
}
