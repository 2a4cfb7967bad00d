ApiServer.Create(args).Run();
