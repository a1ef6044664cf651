using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

// The engine stand-in and the game's framework keep static state: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class TestThreads
{
	/// <summary>
	/// A test runs its frames on a pool thread, faster than real time, while the server stand-in and the engine's
	/// downloads answer on other pool threads: enough of them from the start, so that on a machine of few cores an answer
	/// does not wait for the pool to grow while the game's 30 s of frames run out.
	/// </summary>
	[ModuleInitializer]
	internal static void Start()
	{
		ThreadPool.SetMinThreads(32, 32);
	}
}
