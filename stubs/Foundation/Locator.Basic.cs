// Replacement for the RENBEVIA.Foundation.Locator.Basic package, handed on to
// Microsoft.Extensions.DependencyInjection: singletons resolved with constructor injection, where a
// later registration of an interface wins. Registrations made after the first Resolve are not seen.
using Microsoft.Extensions.DependencyInjection;

namespace RENBEVIA.Foundation.Locator.Basic
{
	public interface IBasicServiceCollection
	{
		void RegisterSingleton<TInterface, TImplementation>()
			where TInterface : class
			where TImplementation : class, TInterface;
	}

	public interface IBasicLocator
	{
		T Resolve<T>()
			where T : class;
	}

	public class BasicLocator : IBasicServiceCollection, IBasicLocator
	{
		private readonly ServiceCollection _services = new ServiceCollection();
		private ServiceProvider _provider;

		public void RegisterSingleton<TInterface, TImplementation>()
			where TInterface : class
			where TImplementation : class, TInterface
		{
			_services.AddSingleton<TInterface, TImplementation>();
		}

		public T Resolve<T>()
			where T : class
		{
			_provider ??= _services.BuildServiceProvider();
			return _provider.GetRequiredService<T>();
		}
	}
}
