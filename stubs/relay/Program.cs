// Stand-in for the remote-access relay hub, a server that can't be had. One small ASP.NET Core program on
// 127.0.0.1 serves both clients of the product: WinUI's Logic.RemoteHandler (ASP.NET SignalR 2, hub "MyHub",
// long polling at /signalr/signalr: see LongPollingRelay.cs) and WinUInative's RemoteHandler (ASP.NET Core SignalR,
// hub path /torsaNexHub: see TorsaNexHub.cs).
// Start: dotnet run --project stubs/relay -- --urls http://127.0.0.1:8092   (or a bare port: -- 8092)
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Relay;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
if (args.Length > 0 && int.TryParse(args[0], out int port))
    builder.WebHost.UseUrls("http://127.0.0.1:" + port);
else if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:8092");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.AddSignalR();

WebApplication app = builder.Build();
app.MapHub<TorsaNexHub>("/torsaNexHub");
// The SignalR 2 HubConnection adds "/signalr" to the address it is given (ServerURI ends in /signalr already).
app.Map("/signalr/signalr/{action}", LongPollingRelay.Handle);
app.Run();
