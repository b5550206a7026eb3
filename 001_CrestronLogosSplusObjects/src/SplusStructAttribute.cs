/*
 * Tags an S+ structure field with its ordinal index and struct and NV flags; SplusStructureBase
 * later fills in offsets, the array flag and the reflected field.
 */
using System;
using System.Reflection;

namespace Crestron.Logos.SplusObjects
{
    [AttributeUsage(AttributeTargets.All)]
    public class SplusStructAttribute : Attribute
    {
        public int Index { get; set; }
        public uint Offset { get; set; }
        public uint InnerStructArrayOffset { get; set; }
        public FieldInfo Field { get; set; }
        public bool IsStruct { get; set; }
        public bool IsArray { get; set; }
        public bool IsNV { get; set; }

        /// <summary>
        /// Only the index and the two flags are set here; the other properties keep their defaults
        /// until layout assigns them.
        /// </summary>
        public SplusStructAttribute(int idx, bool isStruct, bool isnv)
        {
            this.Index = idx;
            this.IsStruct = isStruct;
            this.IsNV = isnv;
        }

        /// <summary>
        /// Returns the field's type name, or an empty string until Field is assigned.
        /// </summary>
        public override string ToString()
        {
            if (Field != null)
            {
                return Field.FieldType.ToString();
            }

            return string.Empty;
        }
    }



}
