// Stand-ins for the start of the RENBEVIA.Foundation packages General, LifeCycle, Persistency and
// FapiProtocol: this library uses nothing of theirs, so they register nothing.
using RENBEVIA.Foundation.Locator.Basic;

namespace RENBEVIA.Foundation.General.Droid
{
	public static class General
	{
		public static void Init(IBasicServiceCollection serviceCollection, IBasicLocator locator)
		{
		}
	}
}

namespace RENBEVIA.Foundation.LifeCycle.Droid
{
	public static class LifeCycle
	{
		public static void Init(IBasicServiceCollection serviceCollection, IBasicLocator locator)
		{
		}
	}
}

namespace RENBEVIA.Foundation.Persistency.Droid
{
	public static class Persistency
	{
		public static void Init(IBasicServiceCollection serviceCollection, IBasicLocator locator)
		{
		}
	}
}

namespace RENBEVIA.Foundation.FapiProtocol.Droid
{
	public static class FapiProtocol
	{
		public static void Init(IBasicServiceCollection serviceCollection)
		{
		}
	}
}
