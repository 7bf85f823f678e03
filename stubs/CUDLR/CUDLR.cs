// Stand-in for CUDLR (the in-game web console): the server component starts no listener, so it is never enabled;
// console lines are accepted and dropped.
using UnityEngine;

namespace CUDLR
{
	public class Server : MonoBehaviour
	{
		public static int Port = 55055;
		public static bool Enabled { get; private set; }
	}

	public static class Console
	{
		public static void Log(string str) { }
	}
}
