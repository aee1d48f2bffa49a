// Stand-in for the taxi office's HTTP API: see OfficeServer.cs.
// Usage: dotnet run --project stubs/Server [-- --urls http://127.0.0.1:5080 --data DIR]
var config = new ConfigurationBuilder().AddCommandLine(args).Build();
string url = config["urls"] ?? OfficeStandIn.OfficeServer.DefaultUrl;
var app = OfficeStandIn.OfficeServer.Create(url, config["data"] ?? OfficeStandIn.OfficeServer.DefaultDataDir);
Console.WriteLine("[office] listening on " + url);
app.Run();
