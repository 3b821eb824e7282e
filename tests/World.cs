using Android.App;
using Android.Content;
using RENBEVIA.Foundation.Bluetooth.Droid;
using RENBEVIA.Foundation.Locator.Basic;
using Xunit;

// The Android stand-in's world is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	internal static class World
	{
		/// <summary>
		///     Starts from an empty radio world with Bluetooth on, and joins the library as the host app does.
		/// </summary>
		public static BasicLocator Init()
		{
			Application.Context = new Context();
			var locator = new BasicLocator();
			Bluetooth.Init(locator, locator);
			return locator;
		}
	}
}
