// Stand-in for the vendor's licence and update server (the real one is not reachable here).
// It serves download/<channel>/Version.txt from the files under its root and refuses every licence request as an unknown key (404).
// Start it with `dotnet run --project stubs/VendorServer -- 5080` and set `ServerUrl=http://127.0.0.1:5080/` in BulkPDF.ini.
using System.Net;
using System.Text;

namespace Stubs.VendorServer;

public sealed class VendorServer : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly string root;

    private VendorServer(string prefix, string root)
    {
        this.root = root;
        listener.Prefixes.Add(prefix);
        listener.Start();
        Task.Run(ServeAsync);
    }

    public static VendorServer Start(string prefix, string root) => new(prefix, root);

    public void Dispose() => listener.Close();

    private async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception exception) when (exception is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            using var response = context.Response;
            var segments = context.Request.Url!.AbsolutePath.Trim('/').Split('/');
            var filePath = segments is ["download", var channel, "Version.txt"] && !channel.Contains("..")
                ? Path.Combine(root, channel, "Version.txt")
                : null;
            var found = filePath != null && File.Exists(filePath);
            response.StatusCode = found ? 200 : 404;
            var body = Encoding.UTF8.GetBytes(found ? File.ReadAllText(filePath!) : segments[0] == "license" ? "unknown licence key" : "not found");
            response.OutputStream.Write(body);
        }
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        var prefix = $"http://127.0.0.1:{(args.Length > 0 ? int.Parse(args[0]) : 5080)}/";
        using var server = VendorServer.Start(prefix, Path.Combine(AppContext.BaseDirectory, "channels"));
        Console.WriteLine($"Vendor server stand-in listening on {prefix} (Ctrl+C stops it).");
        Thread.Sleep(Timeout.Infinite);
    }
}
