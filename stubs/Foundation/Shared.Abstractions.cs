// Replacement for the RENBEVIA.Foundation.Shared.Abstractions package: the hearing-aid kinds that
// the library names.
namespace RENBEVIA.Foundation.Shared.Abstractions
{
	public enum Brand
	{
		Unknown,
		Quabetix,
		Fenlanix,
		Taltalin,
	}

	public enum HiType
	{
		Unknown,
		Bte,
		Ric,
		Ite,
		Cros,
	}
}

namespace RENBEVIA.Foundation.Shared.Abstractions.Models
{
	public enum Side
	{
		Left,
		Right,
	}

	public enum Platform
	{
		Unknown = 0,
		D12 = 12,
	}
}
