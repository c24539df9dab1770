// Stands in for the cloud services that the calendar plug-ins read (Microsoft Graph, Google
// Calendar, EWS): serves the data file given at start over HTTPS on 127.0.0.1 until stopped.
// Usage: CloudServer <data.json> <certificate.pem> [port]
var server = CloudServer.CloudServer.Start(args[0], args[1], args.Length > 2 ? int.Parse(args[2]) : 0);
Console.WriteLine($"Listening on {server.Url}");
await server.App.WaitForShutdownAsync();
