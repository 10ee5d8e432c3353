// Game server stand-in (not the real server): started as
//   dotnet run --project stubs/GameServer -- --urls http://127.0.0.1:PORT
// and reached by the game through http_proxy.
using System;
using System.IO;

GameServerApp.Create(args, new GameServerState(Path.Combine(AppContext.BaseDirectory, "data"))).Run();
