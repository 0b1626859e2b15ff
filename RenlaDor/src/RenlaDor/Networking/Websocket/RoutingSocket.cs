/*
 * Wraps a ClientWebSocket for the routing service. ConnectAsync has to finish before ReceiveAsync
 * or Send is used. ReceiveAsync is the single read loop that joins partial messages into whole
 * frames, and Send lets only one write through at a time. Close sends a close frame when it can
 * and then aborts, which makes the read loop end and raise OnClosed.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace RenlaDor.Networking.Websocket
{
    /// <summary>
    /// WebSocket connection to the routing service that carries whole binary frames both ways.
    /// Frames are handed to OnFrame one at a time, in the order they arrive.
    /// </summary>
    public class RoutingSocket
    {
        private readonly ClientWebSocket socket = new ClientWebSocket();
        /// <summary>
        /// ClientWebSocket allows only one send in progress at a time, so Send takes this lock and
        /// blocks the caller until the frame is written.
        /// </summary>
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        public event Action<byte[]> OnFrame;
        public event Action OnClosed;

        /// <summary>
        /// The routing service of the REST base: http becomes ws and https becomes wss.
        /// </summary>
        public static Uri GetRoutingUri(string restUrl, string serial)
        {
            // "routing/" is appended directly, so restUrl must end with a slash; a base path of
            // "/api/" gives "/api/routing/". Any scheme other than https becomes ws.
            var builder = new UriBuilder(restUrl + "routing/");
            builder.Scheme = builder.Scheme == "https" ? "wss" : "ws";
            // Escaped so that a serial containing spaces or "&" stays a single query value.
            builder.Query = "device=" + Uri.EscapeDataString(serial);
            return builder.Uri;
        }

        public async Task ConnectAsync(Uri uri, string authToken)
        {
            // The header has to be set before connecting; a null or empty token connects without
            // it.
            if (!string.IsNullOrEmpty(authToken))
                socket.Options.SetRequestHeader("Authorization", "Token " + authToken);
            await socket.ConnectAsync(uri, CancellationToken.None);
        }

        /// <summary>
        /// Reads frames until the socket closes, then raises OnClosed.
        /// </summary>
        public async Task ReceiveAsync()
        {
            var buffer = new byte[16384];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    // One frame can arrive over several receives; they are joined until
                    // EndOfMessage, so the 16384-byte buffer limits only each receive, not the
                    // frame size.
                    using (var frame = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            frame.Write(buffer, 0, result.Count);
                        } while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);

                        // A close message ends the loop, and data received before it in that
                        // message is not delivered.
                        if (result.MessageType == WebSocketMessageType.Close) break;
                        OnFrame?.Invoke(frame.ToArray());
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e);
            }
            // Reached after a close message, an error or an Abort, so each ReceiveAsync call
            // raises OnClosed once.
            OnClosed?.Invoke();
        }

        public void Send(byte[] frame)
        {
            sendLock.Wait();
            try
            {
                // Wait blocks until the frame is sent, and a send failure surfaces as an
                // AggregateException to the caller.
                socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
            }
            finally
            {
                sendLock.Release();
            }
        }

        public void Close()
        {
            try
            {
                if (socket.State == WebSocketState.Open)
                    socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait(2000);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e);
            }
            socket.Abort();
        }
    }
}
