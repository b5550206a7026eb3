using System.Collections.Generic;
using Crestron.Infrastructure;

namespace Crestron.Logos.SplusObjects
{
    public class SplusStructureBase
    {
        /// <summary>
        /// Every top-level structure and every struct array starts with a 4-byte length field
        /// before its data.
        /// </summary>
        public const uint OFFSET_FROM_LEN_FIELD = 4; //4 bytes - len field

        internal protected SortedList<int, SplusStructAttribute> attributesByIndex;
        internal protected SortedList<uint, SplusStructAttribute> attributesByOffset;
        internal bool m_bIsStructureVolatile = false;
        public uint Size;
        public bool IsNV;
        public bool HasPopulateBeenCalled;
        internal bool _firstPopulateCalled = false;
        internal bool _firstPopulateUseFixedSize = false;
        internal uint _firstPopulateOffset = 0;

        public SplusObject Owner;

        protected void SendNVRAMData(int index, byte[] array)
        {
        }

        public SplusStructureBase(SplusObject owner) : this(owner, false)
        {
        }
        
        public SplusStructureBase(SplusObject owner, bool bIsStructureVolatile)
        {
            this.Owner = owner;
            this.m_bIsStructureVolatile = bIsStructureVolatile;
        }

        /// <summary>
        /// On a volatile structure the first call only records its settings and reports size 0;
        /// later calls lay it out.
        /// </summary>
        public virtual uint PopulateCustomAttributeList(bool shouldUseFixedOffsets)
        {
            if (!_firstPopulateCalled)
            {
                _firstPopulateCalled = true;
                _firstPopulateUseFixedSize = shouldUseFixedOffsets;

                if (this.m_bIsStructureVolatile)
                {
                    this.Size = 0;
                    return this.Size;
                }
            }

            // A non-volatile NV structure is laid out once; later calls return the cached size so
            // offsets stay fixed.
            if (this.IsNV && this.HasPopulateBeenCalled) return this.Size;
            return this.PopulateCustomAttributeList(0, shouldUseFixedOffsets, 0);
        }

        public virtual uint PopulateCustomAttributeList(bool shouldUseFixedOffsets, uint innerStructArrayOffset)
        {
            if (!_firstPopulateCalled)
            {
                _firstPopulateCalled = true;
                _firstPopulateUseFixedSize = shouldUseFixedOffsets;
                _firstPopulateOffset = innerStructArrayOffset;

                if (this.m_bIsStructureVolatile)
                {
                    this.Size = 0;
                    return this.Size;
                }
            }

            if (this.IsNV && this.HasPopulateBeenCalled) return this.Size;
            return this.PopulateCustomAttributeList(0, shouldUseFixedOffsets, innerStructArrayOffset);
        }
        
        /// <summary>
        /// Lays out fields in index order and returns the bytes used from startOffset. Example: at
        /// startOffset 0, fields of 2 and 4 bytes sit at 4 and 6, giving Size 10.
        /// </summary>
        public virtual uint PopulateCustomAttributeList(uint startOffset, bool shouldUseFixedOffsets, uint innerStructArrayOffset)
        {
            if (this.attributesByIndex == null)
            {
                //Create sorted lists
                this.attributesByIndex = new SortedList<int, SplusStructAttribute>();
                this.attributesByOffset = new SortedList<uint, SplusStructAttribute>();
            }

            //clear it out to make way for the re-Populate call
            this.attributesByIndex.Clear();
            this.attributesByOffset.Clear();

            // Layout can be long, so the module's keep-alive is pinged first.
            if (this.Owner.ModuleKeepAlive != null) this.Owner.ModuleKeepAlive();

            // Get ALL Splus Struct attributes
            foreach (System.Reflection.FieldInfo field in this.GetType().GetFields())
            {
                //skip the attribute lists
                if (field.Name == "attributesByIndex" || field.Name == "attributesByOffset") continue;

                object[] attributes = field.GetCustomAttributes(typeof(SplusStructAttribute), true);
                if (attributes.Length == 1)
                {
                    SplusStructAttribute splusAttribute = (SplusStructAttribute)attributes[0];
                    if (field.FieldType.IsArray)
                    {
                        splusAttribute.IsArray = true;
                    }

                    splusAttribute.Field = field;
                    this.attributesByIndex.Add(splusAttribute.Index, splusAttribute);

                    if (splusAttribute.IsNV && !this.m_bIsStructureVolatile)
                    {
                        this.IsNV = true;
                    }
                }
            }

            int previousIndex = -1;
            uint offset = startOffset;
            // A start of 0 means a top-level structure, so the first field goes after its length
            // field; nested structures pass their real offset.
            if (startOffset == 0)
            {
                offset += OFFSET_FROM_LEN_FIELD;
            }
            foreach (KeyValuePair<int, SplusStructAttribute> kvp in this.attributesByIndex)
            {
                // Keys are sorted, so any gap or a first index other than 0 fails here.
                if (kvp.Key - 1 != previousIndex)
                {
                    throw new Crestron.Infrastructure.CresException("Missing field");
                }

                object value = kvp.Value.Field.GetValue(this);
                uint valueLength = 0;

                if (!kvp.Value.IsStruct)
                {
                    byte[] data = this.ConvertToByteArray(value, shouldUseFixedOffsets);
                    if (data != null)
                    {
                        valueLength = (uint)data.Length;
                    }

                    kvp.Value.Offset = offset;
                    kvp.Value.InnerStructArrayOffset = innerStructArrayOffset;
                    // Offsets must be unique; a zero-length field before another would share its
                    // offset and make Add throw.
                    this.attributesByOffset.Add(kvp.Value.Offset, kvp.Value);
                }
                else
                {
                    if (!kvp.Value.IsArray)
                    {
                        //if offset is 0 and the inner struct offset is 0 then this struct is just in the outter struct only here
                        //else we need to keep the offset, setting this to 0 means the outter struct needs to dermin moving the offset based on type (struct/array)
                        if (innerStructArrayOffset == 0)
                        {
                            kvp.Value.InnerStructArrayOffset = offset;
                        }
                        else
                        {
                            kvp.Value.InnerStructArrayOffset = innerStructArrayOffset;
                        }

                        SplusStructureBase structRef = (SplusStructureBase)value;
                        // NV is inherited by nested structures so they too are laid out only once.
                        if (this.IsNV) structRef.IsNV = true;

                        //send the inner structs offset if its not 0 else the current offset we are going to start at
                        valueLength = structRef.PopulateCustomAttributeList(offset, shouldUseFixedOffsets, kvp.Value.InnerStructArrayOffset);
                        kvp.Value.Offset = offset;

                        this.attributesByOffset.Add(kvp.Value.Offset, kvp.Value);//add after populate since its a structure
                    }
                    else //is array of structs
                    {
                        kvp.Value.Offset = offset;
                        this.attributesByOffset.Add(kvp.Value.Offset, kvp.Value);//add before populate since its a array of structures

                        // Each struct array reserves 4 bytes for its length field before its first
                        // element.
                        offset += OFFSET_FROM_LEN_FIELD; //move us past the length field

                        //set this for all array instances
                        uint innerOffset = offset;

                        SplusStructureBase[] structRef = (SplusStructureBase[])value;
                        foreach (SplusStructureBase structure in structRef)
                        {
                            if (this.IsNV) structure.IsNV = true;

                            //send the inner structs offset if its not 0 else the current offset we started at
                            valueLength = structure.PopulateCustomAttributeList(offset, shouldUseFixedOffsets, innerOffset);
                            offset += valueLength;
                        }

                        //already did the offseting in the arrays loop
                        valueLength = 0;
                    }
                }

                offset += valueLength;
                previousIndex++;
            }

            this.Size = offset - startOffset;

            // A top-level structure with no data gives 4, the length field alone, which is
            // reported as 0.
            if (startOffset == 0 && this.Size == OFFSET_FROM_LEN_FIELD) //is just the length field and nothing else
            {
                this.Size = 0;
            }

            this.HasPopulateBeenCalled = true;

            return this.Size;
        }


    }
}// namespace Crestron.Logos.SplusObjects
