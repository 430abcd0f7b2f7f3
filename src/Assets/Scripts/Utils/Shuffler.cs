/*
 * Shuffle returns a lazy view. Each enumeration copies the source as it is then and runs a
 * Fisher–Yates shuffle, so unseeded passes give fresh orders, while a given seed repeats its order
 * for the same source.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace System.Linq.Tests
{
	public static class Shuffler
	{
		public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, int seed)
		{
			return new ShuffledEnumerable<T>(source, seed);
		}
		public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
		{
			return new ShuffledEnumerable<T>(source);
		}

		class ShuffledEnumerable<T> : IEnumerable<T>
		{
			private IEnumerable<T> _source;

			/// <summary>
			/// Null means each enumeration creates a new unseeded System.Random.
			/// </summary>
			private int? _seed;
			
			public ShuffledEnumerable(IEnumerable<T> source)
			{
				_source = source;
			}

			public ShuffledEnumerable(IEnumerable<T> source, int seed) : this(source)
			{
				_seed = seed;
			}

			public IEnumerator<T> GetEnumerator()
			{
				var rnd =  _seed == null ? new System.Random() : new System.Random(_seed.Value);
				var itemCopy = _source.ToArray();
				var itemsRemaining = itemCopy.Length;
				
				for(int i = itemCopy.Length - 1; i > 0; i--)
				{
					// Next excludes its upper bound, so i + 1 lets position i stay in place. For 3
					// items, i = 2 picks from 0..2, then i = 1 from 0..1.
					var randomPosition = rnd.Next(0, i + 1);
					
					if (i != randomPosition)
					{
						var item = itemCopy[i];
						itemCopy[i] = itemCopy[randomPosition];
						itemCopy[randomPosition] = item;
					}
				}

				return ((IEnumerable<T>)itemCopy).GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return this.GetEnumerator();
			}
		}
	}
}
