// Stand-in of UnityEngine.Time: game time advanced by the host's frame loop (EngineHost.Step), not the wall clock.
namespace UnityEngine
{
	/// <summary>
	/// fixedTime only mirrors time, and Advance never applies maximumDeltaTime, whereas Unity caps
	/// deltaTime by it.
	/// </summary>
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
		public static float fixedTime { get { return time; } }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = timeSinceLevelLoad = 0f;
			frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
		}

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
		}
	}
}
