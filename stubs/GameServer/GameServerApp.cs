// Game server stand-in (not the real server): the web host. It answers the game's absolute-URL
// requests (through http_proxy) at /api/x and /api//x, gzip-compressed when asked, answers CONNECT
// so the game's websocket reaches /socket.io/, and keeps that socket open.
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

public static class GameServerApp
{
    public static WebApplication Create(string[] args, GameServerState state)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddResponseCompression(options => options.Providers.Add<GzipCompressionProvider>());
        WebApplication app = builder.Build();

        app.Use(async (context, next) =>
        {
            if (context.Request.Method == "CONNECT")
            {
                context.Response.StatusCode = 200;
                return;
            }
            await next();
        });
        app.UseResponseCompression();
        app.UseWebSockets();
        app.Map("/socket.io/", KeepSocketOpen);
        app.Map("/api/{**call}", async context =>
        {
            if (state.unavailable)
            {
                context.Response.StatusCode = 503;
                return;
            }
            string call = ((string)context.Request.RouteValues["call"] ?? "").Trim('/');
            // A repeated field (a retried call sends its form again) counts once, by its last value.
            IFormCollection form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty;
            string answer = state.Handle(call, form.ToDictionary(f => f.Key, f => f.Value[f.Value.Count - 1]));
            if (answer == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(answer);
        });
        return app;
    }

    static async Task KeepSocketOpen(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = 400;
            return;
        }
        using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
        var buffer = new byte[1024];
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, context.RequestAborted);
                if (result.MessageType == WebSocketMessageType.Close) await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
        }
        catch (Exception e) when (e is OperationCanceledException || e is WebSocketException)
        {
        }
    }
}
