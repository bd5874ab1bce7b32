// Stand-in for the settings server: hosts the management API in memory over HTTP/2 without TLS,
// on --urls (default http://localhost:5000). Not the real server.
using Microsoft.AspNetCore.Server.Kestrel.Core;
using ProtoBuf.Grpc.Server;
using Settings.Server.Stub;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureEndpointDefaults(endpoint => endpoint.Protocols = HttpProtocols.Http2));
builder.Services.AddCodeFirstGrpc();
builder.Services.AddSingleton<ManagementService>();

var app = builder.Build();
app.MapGrpcService<ManagementService>();
app.Run();
