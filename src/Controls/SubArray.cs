/*
 * A view onto part of an array that copies nothing: reads and writes through the indexer reach the
 * source array at index offset plus the given index, and enumeration yields the view's elements in
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Sollaza.Controls
{
    class SubArray<T> : IEnumerable<T>, IEnumerable
    {
        private readonly T[] _array;
        private readonly int _offset;
        private readonly int _length;

        public int Length
        {
            get { return _length; }
        }

        /// <summary>
        /// Covers the rest of the array: a 10-element array with offset 3 gives length 7.
        /// </summary>
        public SubArray(T[] array, int offset)
            : this(array, offset, array.Length - offset)
        {
        }

        public SubArray(T[] array, int offset, int length)
        {
            _array = array;
            _offset = offset;
            _length = length;
        }

        public T this[int index]
        {
            get
            {
                // Checks only against the view's length; the constructor takes the offset and
                // length as given.
                if ((index < 0 || index >= _length))
                {
                    throw new IndexOutOfRangeException();
                }

                return _array[_offset + index];
            }
            set
            {
                if ((index < 0 || index >= _length))
                {
                    throw new IndexOutOfRangeException();
                }

                _array[_offset + index] = value;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; (i < _length); i++)
            {
                yield return _array[(_offset + i)];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            for (int i = 0; (i < _length); i++)
            {
                yield return _array[(_offset + i)];
            }
        }
    }
}
