// Game server stand-in (not the real server): started as
//   dotnet run --project stubs/GameServer -- --urls http://127.0.0.1:PORT
// and reached by the game through http_proxy. With GAME_SERVER_STATE set to a file, the players
// are kept there between runs.
using System;
using System.IO;

string dataDir = Path.Combine(AppContext.BaseDirectory, "data");
GameServerApp.Create(args, new GameServerState(dataDir, Environment.GetEnvironmentVariable("GAME_SERVER_STATE"))).Run();
