namespace Crestron.Logos.SplusObjects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Reflection;
    using System.Threading;
    public class CrestronString
    {

        /// <summary>
        /// Contains the actual string data passed in by S+.
        /// </summary>
        protected StringBuilder m_sValue;

        /// <summary>
        /// Encoding of the string
        /// </summary>
        protected internal CrestronStringEncoding m_uiEncoding;

        /// <summary>
        /// Object that owns this buffer
        /// </summary>
        protected SplusObject m_Owner;

        /// <summary>
        /// Stores the field info of the actual capacity for the m_sValue
        /// </summary>
        protected FieldInfo m_sbFieldInfo;

        /// <summary>
        /// Optional mutex used to limit access to buffer
        /// </summary>
        public AutoResetEvent m_BufferReadyEvent;

        /// <summary>
        /// Optional, index into most recently used gather
        /// </summary>
        protected internal int m_iWhereToStartFindInGather = 1;

        /// <summary>
        /// Buiild a new CS string object out of a string object, with no initial capacity
        /// </summary>
        /// <param name="maxCapacity"></param>
        /// <param name="owner"></param>
        public CrestronString(int maxCapacity, SplusObject owner)
            : this(string.Empty, owner == null ? CrestronStringEncoding.eEncodingASCII : owner.InheritedStringEncoding, maxCapacity, owner)
        { }

        /// <summary>
        /// The builder's current text is copied, so later changes to the builder do not affect this
        /// value. The encoding comes from the owner, or is ASCII when there is no owner.
        /// </summary>
        public CrestronString(System.Text.StringBuilder stringValue, int maxCapacity, SplusObject owner)
            : this(stringValue.ToString(), owner == null ? CrestronStringEncoding.eEncodingASCII : owner.InheritedStringEncoding, maxCapacity, owner)
        { }

        /// <summary>
        /// Build a new CS string object out of a string object and a define initial capacity
        /// </summary>
        /// <param name="stringValue"></param>
        /// <param name="uiEncoding"></param>
        /// <param name="maxCapacity"></param>
        /// <param name="owner"></param>
        public CrestronString(System.Text.StringBuilder stringValue, CrestronStringEncoding uiEncoding, int maxCapacity, SplusObject owner)
            : this(stringValue.ToString(), uiEncoding, maxCapacity, owner)
        { }

        /// <summary>
        /// Build a new object given a specific initial capacity, encoding and owner
        /// </summary>
        /// <param name="uiEncoding"></param>
        /// <param name="maxCapacity"></param>
        /// <param name="owner"></param>
        public CrestronString(CrestronString stringValue, CrestronStringEncoding uiEncoding, int maxCapacity, SplusObject owner)
            : this(stringValue.m_sValue.ToString(), uiEncoding, maxCapacity, owner)
        { }

        /// <summary>
        /// Build a CS object out of a second object, copying everything, including the encoding, max capacity, and owner
        /// </summary>
        /// <param name="stringValue"></param>
        public CrestronString(CrestronString stringValue)
            : this(stringValue.m_sValue.ToString(), stringValue.StringEncoding, stringValue.MaxCapacity, stringValue.Owner)
        { }

        /// <summary>
        /// Build a CS object given a specific encoding type, initial capacity, and an owner
        /// </summary>
        /// <param name="uiEncoding"></param>
        /// <param name="maxCapacity"></param>
        /// <param name="owner"></param>
        public CrestronString(CrestronStringEncoding uiEncoding, int maxCapacity, SplusObject owner)
            : this(string.Empty, uiEncoding, maxCapacity, owner)
        { }
        /// <summary>
        /// Initializes a new instance of the CrestronString class from CS arguments.
        /// </summary>
        public CrestronString(char tempChar, SplusObject owner)
        {
            // A single-character value has a fixed limit of 1 and is always ASCII. The owner
            // argument is not stored, so m_Owner stays null.
            _maxCapacity = 1;
            this.m_uiEncoding = CrestronStringEncoding.eEncodingASCII;
            this.m_iWhereToStartFindInGather = 1;
            this.m_Owner = null;
            this.m_BufferReadyEvent = null;
            this.m_sValue = new StringBuilder (1, 1);
            this.m_sValue.Append (tempChar);
        }

        /// <summary>
        /// Initializes a new instance of the CrestronString class from CS arguments.
        /// </summary>
        public CrestronString(string stringValue, SplusObject owner)
            : this(stringValue, stringValue.Length, owner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CrestronString class from CS arguments.
        /// </summary>
        public CrestronString(string stringValue, int maxCapacity, SplusObject owner)
            : this(stringValue, owner == null ? CrestronStringEncoding.eEncodingASCII : owner.InheritedStringEncoding, maxCapacity, owner)
        {
        }


        /// <summary>
        /// This constructor creates another string copying from a string builder.
        /// This constructor is primarily used to make a substring of the current string
        /// </summary>
        /// <param name="sbValue">string builder value</param>
        /// <param name="startIndex">start index to get the new string</param>
        /// <param name="length">length of the copy</param>
        /// <param name="owner">owner of the new string</param>
        public CrestronString(StringBuilder sbValue, int startIndex, int length, SplusObject owner)
        {
            this.m_BufferReadyEvent = null;
            // ToString(startIndex, length) throws when the range falls outside the source.
            // Substring relies on this and catches it.
            this.m_sValue = new StringBuilder(sbValue.ToString(startIndex, length));

            if (owner != null)
            {
                this.m_uiEncoding = owner.InheritedStringEncoding;
            }
            else
            {
                this.m_uiEncoding = CrestronStringEncoding.eEncodingASCII;
            }

            this.m_Owner = owner;
            this.m_sbFieldInfo = null;
            // A substring has no size limit, whatever the source's limit was.
            _maxCapacity = int.MaxValue;
        }

        public CrestronString(string stringValue, CrestronStringEncoding uiEncoding, int maxCapacity, SplusObject owner)
        {
            this.m_BufferReadyEvent = null;

            // A maxCapacity of 0 means no limit: _maxCapacity becomes int.MaxValue and the builder
            // starts with room for 128 characters. Through the (string, owner) constructor an
            // empty string also gets capacity 0, so it is unlimited too. A copy of an unlimited
            // string passes int.MaxValue, and is unlimited in the same way.
            if (maxCapacity == 0 || maxCapacity == int.MaxValue)
            {
                this.m_sbFieldInfo = null;
                _maxCapacity = int.MaxValue;
                this.m_sValue = new System.Text.StringBuilder(stringValue, 128);
            }
            else
            {
                _maxCapacity = maxCapacity;
                // The builder is given maxCapacity as its starting capacity. The length is then
                // cut, so a longer initial value is truncated. For example, "abcdef" with capacity
                // 4 keeps "abcd".
                this.m_sValue = new StringBuilder(stringValue, maxCapacity);
                if (stringValue.Length > maxCapacity)
                {
                    this.m_sValue.Length = maxCapacity;
                }
            }
            this.m_uiEncoding = uiEncoding;
            this.m_Owner = owner;
        }
        /// <summary>
        /// Remove string operation
        /// </summary>
        /// <param name="length">amount to remove </param>
        /// <param name="bGrabLock">do we grab lock </param>
        /// <returns>removed call</returns>
        public virtual CrestronString Remove(int length, bool bGrabLock)
        {
            CrestronString str = null;

            if(bGrabLock && m_BufferReadyEvent != null)
            {
                // The locked path repeats the length check and removal under the event.
                // SendValueToLogic below runs only after the event has been signalled again.
                str = RemoveWithLockAndBufferEvent(length, str);
            }
            else if (this.m_sValue.Length < length || length <= 0)
            {
                if (this.m_Owner != null)
                    this.m_Owner.Error("Invalid remove length: {0}  String length : {1}\r\n", length, this.m_sValue.Length);
                str = new CrestronString(string.Empty, Owner);
            }
            else
            {
                // The removed text is copied before the builder is changed. The copy comes from
                // the substring constructor, so it has no size limit.
                str = Substring(0, length);
                this.m_sValue.Remove(0, length);
                // Invalid most recent gather
                this.m_iWhereToStartFindInGather = 1;
            }

            // This runs on every path, including an invalid length and a lock timeout.
            SendValueToLogic();
            return str;
        }

        private CrestronString RemoveWithLockAndBufferEvent(int length, CrestronString str)
        {
            bool eventHeld = false;

            try
            {
                if (!this.m_BufferReadyEvent.WaitOne(this.m_Owner.BufferReadyEventLongTimeOut, false))
                {
                    this.m_Owner.Error(
                        Crestron.Infrastructure.ErrorLogger.ECrestronErrorLevels.eCriticalError,
                        " Remove - Unable to grab buffer ready event - data could be corrupted \r\n");
                    return new CrestronString(string.Empty, this.StringEncoding, 0, this.m_Owner);
                }
                // Records that the event is held, so the finally block signals it only when the
                // wait succeeded. Signalling after a failed wait would let another holder in at
                // the same time.
                eventHeld = true;

                if (this.m_sValue.Length < length || length <= 0)
                {
                    this.m_Owner.Error("Invalid remove length: {0}  String length : {1}\r\n", length, this.m_sValue.Length);
                    return new CrestronString(string.Empty, Owner);
                }

                str = Substring(0, length);
                this.m_sValue.Remove(0, length);
                // Invalid most recent gather
                this.m_iWhereToStartFindInGather = 1;
            }
            finally
            {
                // Every return inside the try, including the invalid-length one, passes through
                // here, so the event is released on each exit path after a successful wait.
                if (eventHeld)
                {
                    this.m_BufferReadyEvent.Set();
                }
            }
            return str;
        }
        /// <summary>
        /// Value property getter/setter.
        /// </summary>
        public virtual StringBuilder Value
        {
            get
            {
                return m_sValue;
            }
            set
            {
                UpdateValue(value.ToString());
            }
        }

        /// <summary>
        /// substring call 
        /// </summary>
        /// <param name="startIndex">index to start copying</param>
        /// <param name="length">length to copy</param>
        /// <returns>new string</returns>
        public CrestronString Substring(int startIndex, int length)
        {
            try
            {
                return new CrestronString(m_sValue, startIndex, length, m_Owner);
            }
            catch
            {
                // just return an empty string if an exception occurs.
                return new CrestronString(string.Empty, 0, m_Owner);
            }
        }
        /// <summary>
        /// AppendValue given a string 
        /// </summary>
        /// <param name="newString">string value to append</param>
        public virtual void AppendValue(string newString)
        {
            if (newString.Length <= 0)
            {
                return;
            }

            try
            {
                // On overflow only the part that fits is appended. For example, with MaxCapacity
                // 10, current length 7 and 5 new characters, Remove(3, 2) keeps the first 3 new
                // characters and the length becomes 10.
                if (this.Value.Length + newString.Length > this.MaxCapacity)
                {
                    if (m_Owner != null)
                    {
                        this.m_Owner.Error("Overflow. Capacity = {0}. Length = {1}\r\n",this.MaxCapacity, Value.Length + newString.Length);
                    }
                    this.Value.Append(newString.Remove(this.MaxCapacity - this.Value.Length, Value.Length + newString.Length - MaxCapacity));
                }
                else
                {
                    this.Value.Append(newString);
                }
            }
            catch
            {
                if (this.m_Owner.IsShowExtraEnabled)
                {
                    this.m_Owner.Error("AppendValue: Capacity=" + MaxCapacity + " original=" + Value.Length + " new = " + newString.Length);
                }
            }
        }

        /// <summary>
        /// AppendValue given an object
        /// </summary>
        /// <param name="newString">CS string value to append</param>
        public virtual void AppendValue(CrestronString newString)
        {
            AppendValue(newString.ToString());
        }

        /// <summary>
        /// AppendValue given an object
        /// </summary>
        /// <param name="newString">System.Text.StringBuilder value to append</param>
        public virtual void AppendValue(System.Text.StringBuilder newString)
        {
            if (newString.Length <= 0)
            {
                return;
            }

            try
            {
                if (this.Value.Length + newString.Length > this.MaxCapacity)
                {
                    if (m_Owner != null)
                    {
                        this.m_Owner.Error("Overflow. Capacity = {0}. Length = {1}\r\n",
                            this.MaxCapacity, this.Value.Length + newString.Length);
                    }
                    // As in the string overload, only the leading part of the new text that fits
                    // is appended, so a builder that holds MaxCapacity as its own limit takes it.
                    this.Value.Append(newString.ToString(), 0, this.MaxCapacity - this.Value.Length);
                }
                else
                {
                    this.Value.Append(newString);
                }
            }
            catch
            {
                if (this.m_Owner != null && this.m_Owner.IsShowExtraEnabled)
                {
                    this.m_Owner.Error("AppendValue: Capacity=" + MaxCapacity + " original=" + Value.Length + " new = " + newString.Length);
                }
            }
        }
        /// <summary>
        /// Executed after the string is updated, outside of the protection of m_BUfferReadyEvent
        /// </summary>
        public virtual void SendValueToLogic()
        {
        }

        /// <summary>
        /// UpdateValue given a string
        /// </summary>
        /// <param name="newString">string value to update</param>
        public virtual void UpdateValue(string newString)
        {
            UpdateValue(newString, this.m_uiEncoding, null);
        }

        /// <summary>
        /// UpdateValue given a string
        /// </summary>
        /// <param name="newString">string value to update</param>
        /// <param name="s">custom attribute list to be populated</param>
        public virtual void UpdateValue(string newString, SplusStructureBase s)
        {
            UpdateValue(newString, this.m_uiEncoding, s);
        }

        /// <summary>
        /// UpdateValue given a CrestronString
        /// </summary>
        /// <param name="newString">CrestronString value to update</param>
        public virtual void UpdateValue(CrestronString  newString)
        {
            UpdateValue(newString, this.m_uiEncoding, null);
        }

        /// <summary>
        /// UpdateValue given a CrestronString
        /// </summary>
        /// <param name="newString">CrestronString value to update</param>
        /// <param name="s">custom attribute list to be populated</param>
        public virtual void UpdateValue(CrestronString newString, SplusStructureBase s)
        {
            UpdateValue(newString, this.m_uiEncoding, s);
        }

        /// <summary>
        /// UpdateValue given a CrestronString and encoding.
        /// </summary>
        /// <param name="newString">CrestronString value to update</param>
        /// <param name="encoding">encoding type for string</param>
        public void UpdateValue(CrestronString newString, CrestronStringEncoding encoding)
        {
            UpdateValue(newString, encoding, null);
        }

        /// <summary>
        /// UpdateValue given a CrestronString and encoding.
        /// </summary>
        /// <param name="newString">CrestronString value to update</param>
        /// <param name="encoding">encoding type for string</param>
        public void UpdateValue(CrestronString newString, CrestronStringEncoding encoding, SplusStructureBase s)
        {
            UpdateValue(newString.m_sValue.ToString(), encoding, s);
        }

        /// <summary>
        /// Given a string, update the current internal string to the new string.
        /// </summary>
        /// <param name="newString">string to be copied.</param>
        public virtual void UpdateValue(string newString, CrestronStringEncoding enc, SplusStructureBase s)
        {
            // Replacing a value means clearing and then appending, so the new value is truncated
            // to MaxCapacity in the same way as an append. The encoding is set after the text has
            // been stored.
            ClearBuffer();
            AppendValue(newString);
            this.m_uiEncoding = enc;
            if (s != null)
            {
                // The custom attribute list of the given structure is refreshed only when a
                // structure is passed in.
                s.PopulateCustomAttributeList(false);
            }
        }

        public virtual void UpdateValue(Crestron.SimplSharp.SimplSharpString simplSharpStringObject)
        {
            this.UpdateValue(simplSharpStringObject.ToString(), simplSharpStringObject.StringEncoding, null);
        }

        /// <summary>
        /// Gets the encoding of the current object
        /// </summary>
        public CrestronStringEncoding StringEncoding
        {
            get { return this.m_uiEncoding; }
            set 
            {
                // Assigning the current encoding does nothing. Only UTF-16 and ASCII are
                // converted; any other value logs a warning and leaves the encoding unchanged.
                if (this.m_uiEncoding != value)
                {
                    if (value == CrestronStringEncoding.eEncodingUTF16)
                    {
                        this.ToUTF16();
                    }
                    else if (value == CrestronStringEncoding.eEncodingASCII)
                    {
                        this.ToASCII();
                    }
                    else
                    {
                        this.Owner.Error(Crestron.Infrastructure.ErrorLogger.ECrestronErrorLevels.eWarning, "Invalid encoding type passed in for conversion" + value);
                    }
                }
            }
        }
        /// <summary>
        /// Gets the owner of the string object
        /// </summary>
        public SplusObject Owner
        {
            get { return this.m_Owner; }
        }

        /// <summary>
        /// Converts the current object into String
        /// </summary>
        /// <returns>the string that is part of this object</returns>
        public override string ToString()
        {
            return m_sValue.ToString();
        }

        /// <summary>
        /// Converts a CrestronString into a SimplSharpString
        /// </summary>
        /// <param name="crestronString">String to be converted</param>
        /// <returns>Converted string</returns>
        public Crestron.SimplSharp.SimplSharpString ToSimplSharpString(CrestronString crestronString)
        {
            return this.ToSimplSharpString(crestronString.ToString(), crestronString.StringEncoding);
        }

        public Crestron.SimplSharp.SimplSharpString ToSimplSharpString()
        {
            return this.ToSimplSharpString(this.ToString(), this.StringEncoding);
        }

        /// <summary>
        /// Converts a string into a SimplSharpString
        /// </summary>
        /// <param name="newString">String to be converted</param>
        /// <param name="encoding">Encoding used to encode the string</param>
        /// <returns>Converted string</returns>
        public Crestron.SimplSharp.SimplSharpString ToSimplSharpString(string newString, CrestronStringEncoding encoding)
        {
            return new Crestron.SimplSharp.SimplSharpString(newString, encoding);
        }

        /// <summary>
        /// Implicit cast CrestronString to SimplSharp string (Cast then will be implicitly accepted by SimplSharp functions)
        /// </summary>
        /// <param name="cStr"></param>
        /// <returns></returns>
        public static implicit operator Crestron.SimplSharp.SimplSharpString(CrestronString cStr)
        {
            return new Crestron.SimplSharp.SimplSharpString(cStr.ToString(), cStr.StringEncoding);
        }

        /// <summary>
        /// Cast cstring to string
        /// </summary>
        /// <param name="cStr"></param>
        /// <returns></returns>
        public static explicit operator string(CrestronString cStr)
        {
            return cStr.ToString();
        }

        /// <summary>
        /// Cast string to cs string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static implicit operator CrestronString(string str)
        {
            // A value made from a plain string has no owner, uses ASCII, and has a limit equal to
            // the string's length. An empty string therefore gets no limit.
            return new CrestronString (str, (SplusObject)null);
        }

        public static uint NUM_UNICODE_UNITS_IN_CHAR = 4;
        /// <summary>
        /// Clear all buffers
        /// </summary>
        public virtual void ClearBuffer()
        {
            // Clearing keeps the capacity and the limit, and resets the gather search position.
            this.Value.Length = 0;
            m_iWhereToStartFindInGather = 1;
        }

        /// <summary>
        /// used to find out the length of the current object
        /// </summary>
        /// <returns></returns>
        public int Len()
        {
            return this.Value.Length;
        }
                /// <summary>
        /// used to find out the length of the current object
        /// </summary>
        /// <returns></returns>
        public int Length()
        {
            return this.Value.Length;
        }

        int _maxCapacity;

        public int MaxCapacity
        {
            get { return _maxCapacity; }
            set {
                    // The field lookup is done once and cached in m_sbFieldInfo. It writes the
                    // builder's private maximum so that the builder itself holds the same limit as
                    // _maxCapacity.
                    if (m_sbFieldInfo == null)
                    {
                        m_sbFieldInfo = typeof(System.Text.StringBuilder).GetField("m_MaxCapacity", BindingFlags.Instance | BindingFlags.NonPublic);
                    }
                    m_sbFieldInfo.SetValue(m_sValue, value);
                    _maxCapacity = value;
                        // Lowering the limit truncates any existing text beyond it and shrinks the
                        // allocated capacity to match.
                        if (m_sValue.Length > value)
                        {
                            m_sValue.Length = value;
                        }
                        if (m_sValue.Capacity > value)
                        {
                            m_sValue.Capacity = value;
                        }
                }
        }


        public int GetCapacity()
        {
            return MaxCapacity;
        }



        public static bool operator ==(CrestronString a, CrestronString b)
        {
            // If both are null, or both are same instance, return true.
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Comparing lengths first avoids building two strings when the values cannot be equal.
            // Equal lengths still need the full ordinal comparison.
            if (a.m_sValue.Length != b.m_sValue.Length)
            {
                return false;
            }

            return a.Value.ToString() == b.Value.ToString();
        }

        public static bool operator ==(CrestronString a, string b)
        {
            // If both are null, or both are same instance, return true.
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || (b == null))
            {
                return false;
            }

            if (a.m_sValue.Length != b.Length)
            {
                return false;
            }

            return a.Value.ToString() == b;
        }
        public static bool operator ==( string a, CrestronString b)
        {
            // If both are null, or both are same instance, return true.
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if ((a == null) || ((object)b == null))
            {
                return false;
            }

            if (a.Length != b.m_sValue.Length)
            {
                return false;
            }

            return a == b.Value.ToString();
        }


        public static bool operator !=(CrestronString a, CrestronString b)
        {
            return !(a == b);
        }
       public static bool operator !=(CrestronString a, string b)
        {
            return !(a == b);
        }
        public static bool operator !=( string a, CrestronString b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is CrestronString ? this == (CrestronString)obj : Value.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Value.ToString().GetHashCode();
        }
        public static CrestronString operator +(CrestronString a, CrestronString b)
        {
            // Capacity 0 makes the result unlimited, so joining never truncates, even when the
            // operands have limits. The result takes the left operand's encoding and owner.
            CrestronString str = new CrestronString(a.Value, a.m_uiEncoding, 0, a.m_Owner);
            str.Value.Append(b.Value);
            return str;
        }
        public static CrestronString operator +(CrestronString a, string b)
        {
            CrestronString str = new CrestronString(a.Value, a.m_uiEncoding, 0, a.m_Owner);
            str.Value.Append(b);
            return str;
        }
        public static CrestronString operator +(string a, CrestronString b)
        {
            // Here the result takes the right operand's encoding and owner, and the string is
            // inserted in front.
            CrestronString str = new CrestronString(b.Value, b.m_uiEncoding, 0, b.m_Owner);
            str.Value.Insert(0, a);
            return str;
        }
    }
}
