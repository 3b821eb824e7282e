// Stand-in for Android's Android.OS.Build.VERSION: the SDK level is settable, so code that depends
// on it can run on both sides.
namespace Android.OS
{
	public static class Build
	{
		public static class VERSION
		{
			public static int SdkInt { get; set; } = 33;
		}
	}
}
