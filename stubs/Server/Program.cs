// Stands in for the app's REST server: starts the API stand-in, e.g.
// dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--data <folder for uploads>]
BrileRen.Server.ServerApp.Build(args).Run();
