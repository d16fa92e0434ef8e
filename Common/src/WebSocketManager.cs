using System;
using System.Linq;
using System.Net.WebSockets;
using System.Web;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Common
{
    //#################### client websocket 관리  ########################
    public class WebSocketManager
    {
        public delegate void DataReceiveCallBack(byte[] buffer);
        public event DataReceiveCallBack OnDataReceiveCallBack;

        /// <summary>
        /// The token source and socket are created with the instance and reused by every call.
        /// After shutdown the token stays cancelled, so this instance cannot connect again.
        /// </summary>
        private CancellationTokenSource disposalTokenSource = new CancellationTokenSource();
        private ClientWebSocket webSocket = new ClientWebSocket();
        private String url = "ws://";

        DeviceNetworkMode device_type = DeviceNetworkMode.IMU;

        public WebSocketManager(DeviceNetworkMode device_type)
        {
            this.device_type = device_type;
        }
        public void shutdown()
        {
            this.disposalTokenSource.Cancel();

            // The close is started but not awaited, so shutdown returns before the close handshake
            // has finished.
            this.webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "this.is not necessary", CancellationToken.None);
        }
        public async Task Connect(String ip, String port)
        {
            url = "ws://" + ip + ":" + port;

            try
            {
                await this.webSocket.ConnectAsync(
                    new Uri(url), this.disposalTokenSource.Token);

                // Not awaited, so the loop runs on its own and Connect returns as soon as the
                // handshake is done. An exception raised inside the loop stays in the discarded
                // task.
                _ = this.ReceiveLoop(); // async
                
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task SendMessageAsync(byte[] message)
        {
            ArraySegment<byte> byteToSend = new ArraySegment<byte>(message);
            await this.webSocket.SendAsync(
                byteToSend, WebSocketMessageType.Binary, true, this.disposalTokenSource.Token);
        }

        async Task ReceiveLoop()
        {
            var loopToken = this.disposalTokenSource.Token;
            // This buffer is reused for every message. A message longer than 999999 bytes runs
            // past its end, so the slice throws and the loop ends. Received data is copied out
            // below because the next receive overwrites the buffer.
            var buffer = new ArraySegment<byte>(new byte[999999]);
            while (!loopToken.IsCancellationRequested)
            {
                WebSocketReceiveResult result = await this.webSocket.ReceiveAsync(buffer, this.disposalTokenSource.Token);
                int count = result.Count;
                while (!result.EndOfMessage)
                {
                    result = await this.webSocket.ReceiveAsync(buffer.Slice(count), this.disposalTokenSource.Token);
                    count += result.Count;
                }
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }

                var data = new byte[count];
                Array.Copy(buffer.Array, data, count);

                //!  데이터 전송 
                if (OnDataReceiveCallBack != null)
                {
                    OnDataReceiveCallBack(data);
                }

            }
        }

    }
}
