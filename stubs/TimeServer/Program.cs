// Stand-in for the game's time servers (time-primary/time-secondary gettime.php, not reachable here): answers every GET, also in proxy form, with the local time as "yyyy/MM/dd H:mm:ss", which src/ServerTime.cs parses.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

internal static class Program
{
    private static async Task<int> Main(string[] args)
    {
        int port;
        if (args.Length != 1 || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port) || port > 65535)
        {
            Console.Error.WriteLine("usage: dotnet run --project stubs/TimeServer -- PORT");
            return 2;
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on " + ((IPEndPoint)listener.LocalEndpoint).Port);

        while (true)
        {
            TcpClient client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => HandleAsync(client));
        }
    }

    private static async Task HandleAsync(TcpClient client)
    {
        try
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                stream.ReadTimeout = 10000;
                var reader = new StreamReader(stream, Encoding.ASCII, false, 1024, leaveOpen: true);
                string requestLine = await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10));
                if (requestLine == null) return;
                // Headers are read up to the blank line and ignored.
                string header;
                while (!string.IsNullOrEmpty(header = await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10)))) { }

                bool isGet = requestLine.StartsWith("GET ", StringComparison.Ordinal);
                string status = isGet ? "200 OK" : "405 Method Not Allowed";
                string body = isGet
                    ? DateTime.Now.ToString("yyyy/MM/dd H:mm:ss", CultureInfo.InvariantCulture)
                    : "only GET is answered\n";
                byte[] bodyBytes = Encoding.ASCII.GetBytes(body);
                string head = "HTTP/1.1 " + status + "\r\n"
                    + "Content-Type: text/plain\r\n"
                    + "Content-Length: " + bodyBytes.Length.ToString(CultureInfo.InvariantCulture) + "\r\n"
                    + (isGet ? "" : "Allow: GET\r\n")
                    + "Connection: close\r\n\r\n";
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                await stream.WriteAsync(headBytes, 0, headBytes.Length);
                await stream.WriteAsync(bodyBytes, 0, bodyBytes.Length);
                await stream.FlushAsync();
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException || e is TimeoutException || e is ObjectDisposedException)
        {
            // A client that goes away or stays silent is dropped.
        }
    }
}
