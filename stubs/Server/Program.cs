// Stand-in for the supervision server: starts it on the port given (0 or none = any free port) and prints the port line.
var (app, port) = await Server.ServerHost.StartAsync(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? args[1] : null);
Console.WriteLine($"listening on https://127.0.0.1:{port}");
await app.WaitForShutdownAsync();
