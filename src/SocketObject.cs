using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Keeps one websocket open to the game server (NetworkManager.SocketUrl). It connects in the
/// background; a failure is logged and the next call tries again, so it never stops the HTTP calls.
/// </summary>
public class SocketObject
{
    private static SocketObject instance;

    public static SocketObject Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new SocketObject();
            }
            return instance;
        }
    }

    private ClientWebSocket socket;

    public bool IsConnected
    {
        get { return socket != null && socket.State == WebSocketState.Open; }
    }

    public void ConnectSocket()
    {
        if (socket != null && (socket.State == WebSocketState.Open || socket.State == WebSocketState.Connecting))
        {
            return;
        }

        ClientWebSocket newSocket = new ClientWebSocket();
        socket = newSocket;
        Task.Run(async () =>
        {
            try
            {
                await newSocket.ConnectAsync(new Uri(NetworkManager.SocketUrl), CancellationToken.None);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Socket connection failed: " + ex.GetBaseException().Message);
            }
        });
    }
}
