// Starts the cloud stand-in (CloudServer) on 127.0.0.1: dotnet run --project stubs/cloud -- <folder> [port]
using lanbenia.stubs.cloud;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: cloud <folder> [port]");
    return 2;
}

using var server = new CloudServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 5080);
server.Start();
Console.WriteLine($"Answering from {Path.GetFullPath(args[0])} on {server.BaseAddress}; set PNDS_CLOUD_BASE_ADDRESS={server.BaseAddress}");
await Task.Delay(Timeout.Infinite);
return 0;
