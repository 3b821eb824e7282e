// Stand-in for Android's Android.App: the application context, which a test or the example may
// replace with a new Context to start from an empty radio world, and Activity.
using Android.Content;

namespace Android.App
{
	public static class Application
	{
		public static Context Context { get; set; } = new Context();
	}

	public class Activity : Context
	{
	}
}
