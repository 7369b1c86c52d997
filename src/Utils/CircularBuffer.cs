/*
 * Keeps a fixed-size ring of the latest items: PushBack writes just past the newest and, once
 * full, advances the start so the oldest is overwritten; enumeration walks count slots from the
 * start, wrapping by modulo.
 */
using System.Collections;
using System.Collections.Generic;

namespace Utils
{
	/// <summary>
	/// Keeps the last <c>capacity</c> items pushed; enumerates them oldest first.
	/// </summary>
	public class CircularBuffer<T> : IEnumerable<T>
	{
		private readonly T[] _items;
		private int _start;
		private int _count;

		public CircularBuffer(int capacity)
		{
			_items = new T[capacity];
		}

		public void PushBack(T item)
		{
			// With capacity 3 holding a, b, c at start 0, pushing d writes slot (0+3)%3=0 and
			// moves start to 1, so enumeration gives b, c, d.
			_items[(_start + _count) % _items.Length] = item;
			if (_count < _items.Length)
			{
				_count++;
			}
			else
			{
				_start = (_start + 1) % _items.Length;
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (var i = 0; i < _count; i++)
			{
				yield return _items[(_start + i) % _items.Length];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
