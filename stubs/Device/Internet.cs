/*
 * Each accepted client gets its own task, which reads until the blank line ending the headers or
 * about 64 KiB, then sends an empty-bodied 200 or 503 by On and closes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Device
{
    /// <summary>
    /// The phone's network: an HTTP proxy on the loopback that answers every request while the internet is on and
    /// refuses it while it is off, so no request leaves this machine.
    /// </summary>
    class Internet
    {
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public Internet(bool on)
        {
            On = on;
            _listener.Start();
            Address = new Uri("http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port);
            Task.Run(Accept);
        }

        public bool On { get; set; }

        public Uri Address { get; }

        public void Stop() => _listener.Stop();

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        async Task Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                var request = new StringBuilder();
                var buffer = new byte[4096];
                while (!request.ToString().Contains("\r\n\r\n") && request.Length < 65536)
                {
                    int read = await stream.ReadAsync(buffer, 0, buffer.Length);
                    if (read == 0)
                        return;
                    request.Append(Encoding.ASCII.GetString(buffer, 0, read));
                }
                string status = On ? "200 OK" : "503 Service Unavailable";
                byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(answer, 0, answer.Length);
            }
        }
    }
}
