// Stand-in for the vendor's update server: answers GET /version?productCode=CODE with {"CurrentVersion":N},
// the newest version of that product code in versions.txt beside it ("CODE VERSION" a line); an unknown code gets 404.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

var listener = new HttpListener();
listener.Prefixes.Add($"http://localhost:{args[0]}/");
listener.Start();
Console.WriteLine($"Listening on http://localhost:{args[0]}/version");
var data = Path.Combine(AppContext.BaseDirectory, "versions.txt");
while (true)
{
    var context = listener.GetContext();
    var productCode = context.Request.QueryString["productCode"];
    var version = File.ReadAllLines(data)
        .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        .Where(fields => fields.Length == 2 && fields[0] == productCode)
        .Select(fields => fields[1])
        .FirstOrDefault();
    if (context.Request.Url.AbsolutePath != "/version" || version == null)
    {
        context.Response.StatusCode = 404;
    }
    else
    {
        var body = Encoding.UTF8.GetBytes($"{{\"CurrentVersion\":{version}}}");
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(body);
    }
    context.Response.Close();
}
