// The server stand-in on its own, for starts that share one server: `dotnet run --project stubs/GameServer [PORT]` logs its
// address ("GameServer: listening on URL") and serves until stopped.
using System.Threading;

public static partial class GameServer
{
	static void Main(string[] args)
	{
		Start(args.Length > 0 ? int.Parse(args[0]) : 0);
		Thread.Sleep(Timeout.Infinite);
	}
}
