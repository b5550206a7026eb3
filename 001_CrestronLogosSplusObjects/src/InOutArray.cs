/*
 * Wraps a fixed-size array behind 1-based indexers. Every indexed read or write goes through
 * CheckIndex, which maps the index to a 0-based slot. A bad index is passed to the owner's Error
 * method rather than thrown. Enumeration walks the slots directly.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    /// Class for io array checks.
    /// </summary>
    public class InOutArray<T> : IEnumerable<T>, System.Collections.IEnumerable
    {
        private T[] arr;
        private uint m_iSize;
        private SplusObject m_Owner;

        /// <summary>
        /// Maps 1-based to 0-based, so index 3 becomes slot 2. Index 0 and any index above Length
        /// are both reported and then fall back to slot 0, so the access lands on the first
        /// element.
        /// </summary>
        private uint CheckIndex(uint index)
        {
            uint zeroBasedIndex = 0;

            if (index == 0)
                m_Owner.Error("In/Out Array accessed with index 0.  Using index 1\r\n");
            else if (index < 1 || index > m_iSize)
                m_Owner.Error("In/Out Array index out of bounds.  Index: {0}, Length: {1}\r\n", index, m_iSize);
            else
                zeroBasedIndex = index - 1;
            return zeroBasedIndex;
        }

        /// <summary>
        /// A negative index wraps when cast to uint, so -1 becomes 4294967295 and takes the
        /// out-of-bounds branch.
        /// </summary>
        private int CheckIndex(int index)
        {
            return (int) CheckIndex((uint) index);
        }

        public InOutArray(uint size, SplusObject owner)
        {
            m_iSize = size;
            arr = new T[size];
            m_Owner = owner;
        }

        public T this[uint i]
        {
            get
            {
                return arr[CheckIndex(i)];
            }
            set
            {
                arr[CheckIndex(i)] = value;
            }
        }

        public T this[int i]
        {
            get
            {
                return arr[CheckIndex(i)];
            }
            set
            {
                arr[CheckIndex(i)] = value;
            }
        }

        public uint Length
        {
            get
            {
                return m_iSize;
            }
        }

        #region IEnumerable Members

        /// <summary>
        /// Yields slots 0 through Length-1 in order, without CheckIndex, so enumeration reports no
        /// errors.
        /// </summary>
        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_iSize; i++)
                yield return arr[i];
        }                       
       
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            for (int i = 0; i < m_iSize; i++)
                yield return arr[i];
        }        

        #endregion
    }
}
