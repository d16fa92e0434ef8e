/*
 * Hosts a WebSocket server on all interfaces at the given port, with one OliveACK service at path
 * "/". Each incoming message is decoded with protobuf-net as a DeviceManagerCommand and raised
 * through the static OnMessageReceived event, together with the sending session. A handler can
 * answer that session through send. Because the event is static, every server instance shares the
 * same subscribers.
 */
using System;
using System.IO;
using System.Linq;
using ProtoBuf;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Common
{
    //#################### client websocket 관리  ########################

    public class WebSocketManagerServer
    {
        public class OliveACK : WebSocketBehavior
        {
            int client_count = 0;
            /// <summary>
            /// The event is raised without a null check, so a handler must be subscribed before any
            /// client sends. A message that doesn't decode throws from here.
            /// </summary>
            protected override void OnMessage(MessageEventArgs e)
            {
                MemoryStream stream = new MemoryStream(e.RawData);
                DeviceManagerCommand host_command = Serializer.Deserialize<DeviceManagerCommand>(stream);

                //이벤트 핸들러를 통해 이벤트 발생
                WebSocketManagerServer.OnMessageReceived(this, host_command);
            }
            /// <summary>
            /// Serializes msg with protobuf-net and sends it as one binary message to this session
            /// only.
            /// </summary>
            public void send(DeviceManagerStatus msg)
            {
                MemoryStream stream = new MemoryStream();
                Serializer.Serialize(stream, msg);
                this.Send(stream.ToArray());
            }

            protected override void OnOpen()
            {
                base.OnOpen();
                Console.WriteLine("Client connected");
                client_count++;
                

            }
            protected override void OnClose(CloseEventArgs e)
            {
                base.OnClose(e);
                Console.WriteLine("Client disconnected");
                client_count--;
                

            }
            protected override void OnError(WebSocketSharp.ErrorEventArgs e)
            {
                base.OnError(e);
            }

        }

        // WS 객체 선언
        WebSocketServer wssv;

        public delegate void EventHandler(OliveACK Target, DeviceManagerCommand cmd);

        public static event EventHandler OnMessageReceived;


        //! 생성자 정의 : ws port 설정 및 start 함수 호출
        public WebSocketManagerServer(int port)
        {
            wssv = new WebSocketServer("ws://0.0.0.0:" + port);
            wssv.AddWebSocketService<OliveACK>("/");
            wssv.Start();
        }
        /// <summary>
        /// Stops the server when the object is finalized.
        /// </summary>
        ~WebSocketManagerServer()
        {
            if (wssv != null)
                wssv.Stop();
        }


    }
}
