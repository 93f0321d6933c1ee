Service.Inicializacao.InicializacaoApi.Criar(args).Run();
