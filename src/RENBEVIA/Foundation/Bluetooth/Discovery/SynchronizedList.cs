using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RENBEVIA.Foundation.Bluetooth.Discovery
{
	/// <summary>
	///     A list that the scan and the read-outs share across threads; it enumerates a snapshot.
	/// </summary>
	public class SynchronizedList<T> : IEnumerable<T>
	{
		private readonly List<T> _items = new List<T>();

		public void Add(T item)
		{
			lock (_items)
				_items.Add(item);
		}

		public bool Remove(T item)
		{
			lock (_items)
				return _items.Remove(item);
		}

		public void Clear()
		{
			lock (_items)
				_items.Clear();
		}

		public IEnumerator<T> GetEnumerator()
		{
			lock (_items)
				return _items.ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
