/*
 * Serializes S+ structures to and from flat byte buffers by reflecting over each structure's
 * attributesByOffset and handling every field by its runtime type. The reader and writer walk the
 * same collection in the same order and share one layout: a 4-byte length prefix for the outer
 * structure, then each field. Numbers are raw machine-order bytes. Arrays carry 4-byte dimension
 * headers, strings carry a 4-byte encoding tag and a 4-byte byte count, and structure arrays carry
 * a 4-byte element count. In fixed-offset mode each field sits at its attribute key and strings
 * fill their whole MaxCapacity slot. In variable mode fields are packed back to back.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Crestron.Infrastructure;
using Crestron.Logos.SplusLibrary;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;

namespace Crestron.Logos.SplusObjects
{
    public static class StructureExtentions
    {
        /// <summary>
        /// Reads an outer structure from the start of BArray; the consumed-length result is
        /// dropped.
        /// </summary>
        public static void ConvertFromByteArray(this SplusStructureBase Structure, byte[] BArray, bool shouldUseFixedOffsets)
        {
            int localLen = 0;
            ConvertFromByteArray(Structure, BArray, 0, shouldUseFixedOffsets, false, ref localLen);
        }
        /// <summary>
        /// Fills Structure's fields in place from BArray starting at offset. When isInnerStruct is
        /// false, a 4-byte length prefix is read first. When it is true, the method was called
        /// recursively for a nested structure or an array element, and no prefix is expected.
        /// finalLen returns the bytes this structure accounts for, so a recursive caller can
        /// advance past it. Scalars and arrays are written back with SetValue. Nested structures
        /// are filled through the instance that GetValue returns.
        /// </summary>
        public static void ConvertFromByteArray(this SplusStructureBase Structure, byte[] BArray, int offset, bool shouldUseFixedOffsets, bool isInnerStruct, ref int finalLen)
        {
            int localLen = 0;
            int bufferLen = 0;

            // The attribute list is built lazily, using the arguments saved from the first
            // populate, so attributesByOffset and Size are ready before they are read.
            if (Structure.HasPopulateBeenCalled == false)
            {
                Structure.PopulateCustomAttributeList(0, Structure._firstPopulateUseFixedSize, Structure._firstPopulateOffset);
            }

            // A zero-sized structure has nothing to read, so its fields are left untouched and
            // finalLen is not set.
            if (Structure.Size == 0)
            {
                return;
            }

            // At least 4 bytes are needed for a length prefix or a count. The check runs against
            // the whole buffer, not against what remains after offset.
            if (BArray.Length < 4)
            {
                throw new CresException("Array too small to read for a structure");
            }

            if (isInnerStruct == false)
            {
                // Reads the 4-byte length prefix that the writer stores at offset. A prefix of 0
                // ends the read with every field unchanged.
                ConvertByteArrayToValue<Int32>(Structure, ref BArray, offset, ref bufferLen, shouldUseFixedOffsets, ref localLen);

                if (bufferLen == 0)
                    return;
            }

            if (isInnerStruct == false)
            {
                // In fixed mode the prefix must fit inside the buffer. For example, offset 0 with
                // prefix 120 needs at least 120 bytes. Variable mode skips this check and relies
                // on each field read to fail on its own.
                if (shouldUseFixedOffsets == true && BArray.Length < offset + bufferLen)
                {
                    throw new CresException("Byte array mismatch");
                }
            }

            int currentLocation = 0;
            if (isInnerStruct == false)
            {
                // The outer structure's length includes its 4-byte prefix. An inner structure
                // starts counting at zero because its parent has already counted its header.
                finalLen = 4;
            }
            else
            {
                finalLen = 0;
            }

            // In variable mode the positions depend only on this iteration order. It matches the
            // writer because both loops walk the same attributesByOffset.
            foreach (var item in Structure.attributesByOffset)
            {
                
                // The current field value is fetched first. Conversion is chosen by its runtime
                // type, and existing arrays, strings and nested structures are refilled or resized
                // from it. A null field would fail at GetType in the converter.
                var tempVal = item.Value.Field.GetValue(Structure);

                if (shouldUseFixedOffsets == true)
                {
                    if (isInnerStruct == false)
                    {
                        // Fixed mode takes the attribute key as the byte position relative to
                        // offset. For an outer structure the key is used as it is.
                        currentLocation = (int)(offset + item.Key);
                    }
                    else
                    {
                        // For an inner structure the key is made relative by subtracting
                        // InnerStructArrayOffset. Each element of a structure array therefore
                        // lands at its own keys even though currentLocation is not advanced
                        // between elements.
                        currentLocation = (int) (offset + item.Key - item.Value.InnerStructArrayOffset);
                    }
                }
                else
                {
                    // Variable mode packs fields one after another. The next field starts where
                    // the bytes counted so far end, prefix included.
                    currentLocation = offset + finalLen;
                }

                if (item.Value.IsStruct == false)
                {
                    // T is object here, so the converter dispatches on the field's runtime type.
                    // localLen returns how many bytes that field occupied.
                    ConvertByteArrayToValue(Structure, ref BArray, currentLocation, ref tempVal, shouldUseFixedOffsets, ref localLen);
                    // SetValue is required for value-type fields and for arrays the converter may
                    // have replaced with a resized instance.
                    item.Value.Field.SetValue(Structure, tempVal);
                    finalLen += localLen;
                }
                else
                {
                    if (item.Value.IsArray == false)
                    {
                        SplusStructureBase tempStruct = (SplusStructureBase)tempVal;
                        // Recursion with isInnerStruct true, so no prefix is read. localLen
                        // receives the nested structure's own byte count.
                        ConvertFromByteArray(tempStruct, BArray, currentLocation, shouldUseFixedOffsets, true, ref localLen);
                        finalLen += localLen;
                    }
                    else
                    {
                        SplusStructureBase[] tempArrStructs = (SplusStructureBase[])tempVal;
                        int arrStructCount = 0;
                        int localLen2 = 0;

                        // Reads the 4-byte element count stored ahead of a structure array.
                        ConvertByteArrayToValue(Structure, ref BArray, currentLocation, ref arrStructCount, shouldUseFixedOffsets, ref localLen2);
                        
                        // Structure arrays are never resized on read. The element count in the
                        // buffer must equal the existing array length, or the read fails with
                        // partially filled earlier fields.
                        if (arrStructCount != tempArrStructs.Length)
                        {
                            throw new CresException("Length of structure array read is different than existing length\r\n");
                        }

                        // The count is added to finalLen, as the writer counts it.
                        currentLocation += 4;
                        finalLen += 4;

                        foreach (var s in tempArrStructs)
                        {
                            // Each element is read in place. In fixed mode the element advances
                            // finalLen by its declared Size and positions come from its keys. In
                            // variable mode both finalLen and currentLocation move by the bytes
                            // the element actually consumed.
                            ConvertFromByteArray(s, BArray, currentLocation, shouldUseFixedOffsets, true, ref localLen2);
                            if (shouldUseFixedOffsets == true)
                                finalLen += (int) s.Size;
                            else
                            {
                                finalLen += localLen2;
                                currentLocation += localLen2;   
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes an outer structure into a newly allocated buffer starting at position 0.
        /// </summary>
        public static byte[] ConvertToByteArray(this SplusStructureBase Structure, bool shouldUseFixedOffsets)
        {
            byte[] bArray = null;
            int tempLen = 0;

            return ConvertToByteArray(Structure, ref bArray, 0, shouldUseFixedOffsets, false, ref tempLen);
        }

        /// <summary>
        /// Writes Structure into retval at offset and returns the buffer, allocating one of Size
        /// bytes when retval is null. With isInnerStruct false, the fields start after the
        /// length-field offset, and the total length is written into the prefix at offset once
        /// everything else is placed. finalArrayLen reports the structure's length: Size in fixed
        /// mode, or the packed byte count in variable mode.
        /// </summary>
        public static byte[] ConvertToByteArray(this SplusStructureBase Structure, ref byte[] retval, uint offset,
            bool shouldUseFixedOffsets, bool isInnerStruct, ref int finalArrayLen)
        {
            if(retval == null)
            {
                // A buffer allocated here is sized from Size as it is before the lazy populate
                // below runs.
                retval = new byte[Structure.Size];
            }
            else if(shouldUseFixedOffsets == true && retval.Length < offset + Structure.Size)
            {
                // In fixed mode a caller-supplied buffer must hold the whole structure past
                // offset.
                throw new CresException("Byte length mismatch");
            }

            if (Structure.HasPopulateBeenCalled == false)
            {
                Structure.PopulateCustomAttributeList(0, Structure._firstPopulateUseFixedSize, Structure._firstPopulateOffset);
            }

            uint locationIdx = 0;

            // A zero-sized structure returns the buffer untouched, and finalArrayLen is not set.
            if (Structure.Size == 0)
            {
                return retval;
            }

            if (isInnerStruct == false)
            {
                // An outer structure reserves room ahead of its fields for the length prefix that
                // is written at the end.
                locationIdx = SplusStructureBase.OFFSET_FROM_LEN_FIELD;
            }

            int localLen = 0;

            // In fixed mode positions come from the attribute keys, exactly as in the reader, so
            // fields can be written into a preallocated layout in any order.
            int currentLocation = 0;

            foreach (var item in Structure.attributesByOffset)
            {
                var tempVal = item.Value.Field.GetValue(Structure);

                if (shouldUseFixedOffsets == true)
                {
                    if (isInnerStruct == false)
                    {
                        currentLocation = (int)(offset + item.Key);
                    }
                    else
                    {
                        currentLocation = (int)(offset + item.Key - item.Value.InnerStructArrayOffset);
                    }
                }
                else
                {
                    // In variable mode locationIdx is the running write cursor. It starts past the
                    // prefix for an outer structure and at 0 for an inner one.
                    currentLocation = (int)(offset + locationIdx);
                }

                if (item.Value.IsStruct == false)
                {
                    // T is object, so the value converter selects the encoding from the field's
                    // runtime type and reports the bytes written in localLen.
                    ConvertToByteArray(Structure, tempVal, ref retval, currentLocation, shouldUseFixedOffsets,
                        ref localLen);
                }
                else
                {
                    if (item.Value.IsArray == false)
                    {
                        SplusStructureBase tempStruct = (SplusStructureBase) tempVal;
                        // A nested structure is written without its own prefix, and its length
                        // comes back in localLen.
                        ConvertToByteArray(tempStruct, ref retval, (uint) currentLocation, shouldUseFixedOffsets, true,
                            ref localLen);
                    }
                    else
                    {
                        SplusStructureBase[] tempArrStructs = (SplusStructureBase[]) tempVal;
                        int localLen2 = 0;
                        // The element count goes first as a plain Int32, which makes localLen2
                        // equal to 4.
                        ConvertToByteArray(Structure, tempArrStructs.Length, ref retval, currentLocation, true,
                            ref localLen2);

                        currentLocation += localLen2;
                        locationIdx += (uint) localLen2;

                        // Each element is written with the inner-struct rules. Its length moves
                        // locationIdx, and in variable mode it also moves the write cursor.
                        foreach (var s in tempArrStructs)
                        {
                            ConvertToByteArray(s, ref retval, (uint) currentLocation, shouldUseFixedOffsets, true,
                                ref localLen2);

                            locationIdx += (uint) localLen2;
                            if (shouldUseFixedOffsets == false)
                                currentLocation += localLen2;
                        }

                        // locationIdx has already been advanced for the count and for every
                        // element. Clearing localLen stops the add below from counting a stale
                        // length left over from an earlier field.
                        localLen = 0;
                    }
                }

                locationIdx += (uint) localLen;
            }

            if (shouldUseFixedOffsets == false)
            {
                // For example, a prefix offset of 4 plus an Int16 (2 bytes) plus a one-element
                // UInt16 array (4 + 2 bytes) gives locationIdx 12. That value is both the reported
                // length and the prefix value.
                finalArrayLen = (int) locationIdx;
            }
            else
            {
                finalArrayLen = (int)Structure.Size;
            }
            
            if (isInnerStruct == false)
            {
                // The length is written last because it is known only after every field is placed.
                // It goes at offset, into the space reserved by OFFSET_FROM_LEN_FIELD.
                ConvertToByteArray(Structure, finalArrayLen, ref retval, (int)offset, shouldUseFixedOffsets, ref localLen);
            }

            return retval;
        }

        /// <summary>
        /// Shorthand for variable-layout reads, used for headers such as counts, encoding tags and
        /// lengths.
        /// </summary>
        internal static void ConvertByteArrayToValue<T>(this SplusStructureBase Structure, ref byte[] localBuffer, int srcOffset, ref T retVal, ref int destOffset)
        {
            ConvertByteArrayToValue(Structure, ref localBuffer, srcOffset, ref retVal, false, ref destOffset);
        }

        /// <summary>
        /// Decodes one value at srcOffset into retVal and returns in destOffset the number of bytes
        /// it consumed. retVal must be non-null because the case is picked from its runtime type
        /// name. Scalars are replaced. Numeric arrays are filled or resized. Strings are updated in
        /// place.
        /// </summary>
        internal static void ConvertByteArrayToValue<T>(this SplusStructureBase Structure, ref byte[] localBuffer, int srcOffset, ref T retVal, bool shouldUseFixedOffset, ref int destOffset)
        {
            Type convertTo = retVal.GetType();

            // A fixed culture is passed to every Convert.ChangeType call, so conversions do not
            // depend on the thread's current culture.
            IFormatProvider format = new System.Globalization.CultureInfo("en-US", true);

            switch (convertTo.Name)
            {
                case "UInt16":
                    {
                        UInt16 tempVal = 0;

                        // Raw bytes are read in the machine's byte order, matching the
                        // BitConverter.GetBytes calls used when writing.
                        tempVal = BitConverter.ToUInt16(localBuffer, srcOffset);
                        retVal = (T)Convert.ChangeType(tempVal, retVal.GetType(), format);
                        destOffset = 2;
                        break;
                    }
                    
                case "UInt32":
                    {
                        UInt32 tempVal = 0;
                        tempVal = BitConverter.ToUInt32(localBuffer, srcOffset);
                        retVal = (T)Convert.ChangeType(tempVal, retVal.GetType(), format);
                        destOffset = 4;
                        break;
                    }
                    
                case "Int16":
                    {
                        Int16 tempVal = 0;

                        tempVal = BitConverter.ToInt16(localBuffer, srcOffset);
                        retVal = (T)Convert.ChangeType(tempVal, retVal.GetType(), format);
                        destOffset = 2;
                        break;                        
                    }
                    
                case "Int32":
                    {
                        Int32 tempVal = 0;

                        tempVal = BitConverter.ToInt32(localBuffer, srcOffset);
                        retVal = (T)Convert.ChangeType(tempVal, retVal.GetType(), format);
                        destOffset = 4;
                        break;
                    }

                case "UInt16[]":
                    {
                        // The value already has this runtime type, so ChangeType returns it
                        // unchanged. The element type is thereby made concrete for the generic
                        // array reader.
                        UInt16[] tempVal = (UInt16[])Convert.ChangeType(retVal, convertTo, format);

                        ConvertByteArrayToValueWithResizeOption(Structure, ref localBuffer, srcOffset, ref tempVal,
                            ref destOffset, shouldUseFixedOffset);
                        // The possibly resized array is stored back into retVal, so the caller's
                        // SetValue can install it on the field.
                        retVal = (T)Convert.ChangeType(tempVal, convertTo, format);
                        break;
                    }

                case "UInt32[]":
                    {
                        UInt32[] tempVal = (UInt32[])Convert.ChangeType(retVal, convertTo, format);
                        ConvertByteArrayToValueWithResizeOption(Structure, ref localBuffer, srcOffset, ref tempVal, ref destOffset, shouldUseFixedOffset);
                        retVal = (T)Convert.ChangeType(tempVal, convertTo, format);
                        break;
                    }
                case "Int16[]":
                    {
                        Int16[] tempVal = (Int16[])Convert.ChangeType(retVal, convertTo, format);
                        ConvertByteArrayToValueWithResizeOption(Structure, ref localBuffer, srcOffset, ref tempVal, ref destOffset, shouldUseFixedOffset);
                        retVal = (T)Convert.ChangeType(tempVal, convertTo, format);
                        break;
                    }

                case "Int32[]":
                    {
                        Int32[] tempVal = (Int32[])Convert.ChangeType(retVal, convertTo, format);
                        ConvertByteArrayToValueWithResizeOption(Structure, ref localBuffer, srcOffset, ref tempVal, ref destOffset, shouldUseFixedOffset);
                        retVal = (T)Convert.ChangeType(tempVal, convertTo, format);
                        break;
                    }

                case "UInt16[,]":
                    {
                        UInt16[,] tempVal = (UInt16[,])Convert.ChangeType(retVal, convertTo, format);

                        ConvertByteArrayToValueWithResizeOption(Structure, ref localBuffer, srcOffset, ref tempVal,
                            ref destOffset, shouldUseFixedOffset);
                        retVal = (T)Convert.ChangeType(tempVal, convertTo, format);
                        break;
                    }
                    
                case "UInt32[,]":
                    {
                        UInt32[,] tempVal = (UInt32[,])Convert.ChangeType(retVal, convertTo, format);
                        ConvertByteArrayToValueWithResizeOption(Structure, ref localBuffer, srcOffset, ref tempVal, ref destOffset, shouldUseFixedOffset);
                        retVal = (T)Convert.ChangeType(tempVal, convertTo, format);
                        break;
                    }

                case "Int16[,]":
                    {
                        Int16[,] tempVal = (Int16[,])Convert.ChangeType(retVal, convertTo, format);
                        ConvertByteArrayToValueWithResizeOption(Structure, ref localBuffer, srcOffset, ref tempVal, ref destOffset, shouldUseFixedOffset);
                        retVal = (T)Convert.ChangeType(tempVal, convertTo, format);
                        break;
                    }

                case "Int32[,]":
                    {
                        Int32[,] tempVal = (Int32[,])Convert.ChangeType(retVal, convertTo, format);
                        ConvertByteArrayToValueWithResizeOption(Structure, ref localBuffer, srcOffset, ref tempVal, ref destOffset, shouldUseFixedOffset);
                        retVal = (T)Convert.ChangeType(tempVal, convertTo, format);
                        break;
                    }                

                case "CrestronString[]":
                    {
                        int arrLen = 0;
                        int len = 0;

                        // Reads the 4-byte string count. len becomes 4, which is also where the
                        // first string starts.
                        ConvertByteArrayToValue(Structure, ref localBuffer, srcOffset, ref arrLen, ref len);

                        if(arrLen == 0)
                        {
                            throw new CresException("Source length is 0");
                        }

                        // For example, 2 UTF-16 strings of MaxCapacity 8 in fixed mode step by 8 ×
                        // NUM_UNICODE_UNITS_IN_CHAR + 8 each. The 8 covers the encoding tag and
                        // the length field.
                        CrestronString[] tempVal = (CrestronString[])Convert.ChangeType(retVal, convertTo, format);
                        // String arrays are never resized on read; the count has to match the
                        // existing array, as for structure arrays.
                        if (arrLen != tempVal.Length)
                        {
                            throw new CresException("Length of string array read is different than existing length\r\n");
                        }
                        int tempSourceOffset = srcOffset + len;
                        destOffset = len;

                        foreach (var t in tempVal)
                        {
                            var t2 = t;
                            // A copy of the loop variable is needed because a foreach variable
                            // cannot be passed by ref.
                            ConvertByteArrayToValue(Structure, ref localBuffer, tempSourceOffset, ref t2, shouldUseFixedOffset, ref len);

                            if (shouldUseFixedOffset == true)
                            {
                                if (t2.StringEncoding == CrestronStringEncoding.eEncodingUTF16)
                                {
                                    tempSourceOffset += (int) (t2.MaxCapacity*CrestronString.NUM_UNICODE_UNITS_IN_CHAR + 8);
                                }
                                else
                                {
                                    tempSourceOffset += t2.MaxCapacity + 8;
                                }
                            }
                            else
                            {
                                // In variable mode the next string starts right after the bytes
                                // this one actually used.
                                tempSourceOffset += len;
                            }
                            
                            destOffset += len;
                        }

                        break;
                    }

                case "CrestronString":
                case "StringInput":
                case "BufferInput":
                case "StringOutput":
                    {
                        // A string is stored as a 4-byte encoding tag, then a 4-byte byte count,
                        // then the bytes. With fixed offsets the bytes fill a MaxCapacity-sized
                        // slot.
                        Int32 tempStringLen = 0;
                        Int32 readLen = 0;
                        UInt32 tempEncoding = 0;

                        // destOffset tracks the bytes consumed by this string and ends at 8 plus
                        // the data or slot size.
                        destOffset = 0;

                        ConvertByteArrayToValue(Structure, ref localBuffer, srcOffset, ref tempEncoding, ref readLen);
                        destOffset += readLen;
                        ConvertByteArrayToValue(Structure, ref localBuffer, srcOffset + readLen, ref tempStringLen, ref readLen);
                        destOffset += readLen;

                        // A tag of 0 is rejected. Only tags 1 and 2 are decoded, and any other tag
                        // throws further down.
                        if (tempEncoding == 0)
                        {
                            throw new CresException("Encoding is invalid");
                        }
                        else
                        {
                            // retVal is never reassigned in this case. The decoded text reaches
                            // the caller only through UpdateValue on the object taken from retVal.
                            CrestronString tempCrestString = (CrestronString)Convert.ChangeType(retVal, convertTo, format);
                            string crestStr = string.Empty;

                            if (tempEncoding == 1)
                            {
                                if (tempStringLen == 0)
                                {
                                    crestStr = string.Empty;
                                }
                                else
                                {
                                    // Tag 1 is decoded with the code page given by
                                    // SplusInterfaceConstants. The count is taken as a byte count.
                                    crestStr = Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetString(localBuffer, srcOffset + destOffset, tempStringLen);
                                }
                                tempCrestString.UpdateValue(crestStr, (CrestronStringEncoding)tempEncoding);
                                if (shouldUseFixedOffset == true)
                                {
                                    // In fixed mode the consumed size is the full slot of
                                    // MaxCapacity bytes, however short the text is.
                                    destOffset += tempCrestString.MaxCapacity;
                                }
                                else
                                {
                                    destOffset += tempStringLen;
                                }
                            }
                            else if (tempEncoding == 2)
                            {
                                if (tempStringLen == 0)
                                {
                                    crestStr = string.Empty;
                                }
                                else
                                {
                                    // Tag 2 is decoded as UTF-16 little-endian, and the count is a
                                    // byte count, so 3 characters give 6 bytes.
                                    crestStr = Encoding.Unicode.GetString(localBuffer, srcOffset + destOffset, tempStringLen);
                                }

                                tempCrestString.UpdateValue(crestStr, (CrestronStringEncoding)tempEncoding);
                                if (shouldUseFixedOffset == true)
                                {
                                    // The fixed UTF-16 slot is MaxCapacity ×
                                    // NUM_UNICODE_UNITS_IN_CHAR bytes.
                                    destOffset += (int) (tempCrestString.MaxCapacity*CrestronString.NUM_UNICODE_UNITS_IN_CHAR);
                                }
                                else
                                {
                                    destOffset += tempStringLen;
                                }
                            }
                            else
                            {
                                throw new CresException("String encoding invalid");
                            }
                        }
                        
                        break;
                    }

                default:
                    {
                        // Any other runtime type throws, for example Byte or String fields.
                        throw new CresException("Conversion for this type not supported yet");
                    }
            }
        }

        /// <summary>
        /// Reads a 4-byte element count and then the raw element bytes into dest, allocating dest
        /// if it is null. An existing array of a different length is rejected rather than replaced.
        /// For example, 3 UInt16 elements take 4 + 6 bytes, so destOffset ends at 10.
        /// </summary>
        public static void ConvertByteArrayToValue<T>(this SplusStructureBase Structure, ref byte[] source, int srcOffset, ref T[] dest, ref int destOffset)
        {
            if (source.Length < 4)
            {
                throw new CresException("Byte array too small to be an array");
            }

            Int32 byteLen = 0;
            int tempLen = 0;
            ConvertByteArrayToValue(Structure, ref source, srcOffset, ref byteLen, ref tempLen);

            destOffset = tempLen;

            // A zero count throws, so empty arrays cannot be read.
            if (byteLen == 0)
            {
                throw new CresException("Zero length in array");
            }

            if (dest == null)
            {
                dest = new T[byteLen];
            }
            else if (dest.Length != byteLen)
            {
                throw new CresException("Destination Length mismatch");
            }
            // The element size comes from a sample element. dest is never empty at this point
            // because a zero count has already been rejected.
            int singleSize = Marshal.SizeOf(dest[0]);
            int blockSize = (singleSize * byteLen);

            destOffset += blockSize;

            // The data starts right after the 4-byte count. Buffer.BlockCopy copies raw bytes, so
            // the element type must be a primitive.
            Buffer.BlockCopy(source, srcOffset + 4, dest, 0, blockSize);
        }

        /// <summary>
        /// Reads the same layout as the variant above. When the stored count differs from the
        /// existing array, it may allocate a fresh array of the stored size instead of failing.
        /// </summary>
        public static void ConvertByteArrayToValueWithResizeOption<T>(this SplusStructureBase Structure, ref byte[] source,
            int srcOffset, ref T[] dest, ref int destOffset, bool bUseFixedOffsets)
        {
            if (source.Length < 4)
            {
                throw new CresException("Byte array too small to be an array");
            }

            Int32 byteLen = 0;
            int tempLen = 0;
            ConvertByteArrayToValue(Structure, ref source, srcOffset, ref byteLen, ref tempLen);

            destOffset = tempLen;

            if (byteLen == 0)
            {
                throw new CresException("Zero length in array");
            }

            if (dest == null)
            {
                dest = new T[byteLen];
            }
            else if (dest.Length != byteLen)
            {
                // Replacing the array is allowed only in variable mode and only for a structure
                // not marked IsNV. In either of the other cases the stored length must match.
                if (false == Structure.IsNV && false == bUseFixedOffsets)     // Wipe out the existing array if it isn't the same size
                    dest = new T[byteLen];
                else
                    throw new CresException("Destination Length mismatch");                
            }

            int singleSize = Marshal.SizeOf(dest[0]);
            int blockSize = (singleSize * byteLen);

            destOffset += blockSize;

            Buffer.BlockCopy(source, srcOffset + 4, dest, 0, blockSize);
        }

        /// <summary>
        /// Reads a two-dimensional array stored as two 4-byte dimensions and then the element bytes
        /// in row-major order. For example, a 2×3 Int16 array takes 8 + 12 bytes, so destOffset
        /// ends at 20. An existing array of a different total size is rejected.
        /// </summary>
        public static void ConvertByteArrayToValue<T>(this SplusStructureBase Structure, ref byte[] source, int srcOffset, ref T[,] dest, ref int destOffset)
        {
            if (source.Length < 8)
            {
                throw new CresException("Byte array too small to be an array");
            }

            Int32 arrLen = 0;
            int len = 0;

            destOffset = len;
            ConvertByteArrayToValue(Structure, ref source, srcOffset, ref arrLen, ref len);

            if (arrLen == 0)
            {
                throw new CresException("Zero length in first dimension of array");
            }

            destOffset += len;

            int arrLen2 = 0;

            // The second dimension follows the first at srcOffset + 4.
            ConvertByteArrayToValue(Structure, ref source, srcOffset + 4, ref arrLen2, ref len);

            if (arrLen2 == 0)
            {
                throw new CresException("Zero length in second dimension of array");
            }

            destOffset += len;

            if (dest == null)
            {
                dest = new T[arrLen, arrLen2];
            }
            else if (dest.Length != arrLen*arrLen2)
            {
                throw new CresException("Destination Length mismatch");
            }
            int singleSize = Marshal.SizeOf(dest[0, 0]);
            int blockSize = (singleSize * arrLen * arrLen2);

            destOffset += blockSize;

            // Element bytes start after the 8-byte header, and BlockCopy fills dest in row-major
            // order.
            Buffer.BlockCopy(source, srcOffset + 8, dest, 0, blockSize);
        }

        /// <summary>
        /// Two-dimensional counterpart of the resizing reader. The dimensions and data are read
        /// exactly as above.
        /// </summary>
        public static void ConvertByteArrayToValueWithResizeOption<T>(this SplusStructureBase Structure,
            ref byte[] source, int srcOffset, ref T[,] dest, ref int destOffset, bool bUseFixedOffsets)
        {
            if (source.Length < 8)
            {
                throw new CresException("Byte array too small to be an array");
            }

            Int32 arrLen = 0;
            int len = 0;

            destOffset = len;
            ConvertByteArrayToValue(Structure, ref source, srcOffset, ref arrLen, ref len);

            if (arrLen == 0)
            {
                throw new CresException("Zero length in first dimension of array");
            }

            destOffset += len;

            int arrLen2 = 0;

            ConvertByteArrayToValue(Structure, ref source, srcOffset + 4, ref arrLen2, ref len);

            if (arrLen2 == 0)
            {
                throw new CresException("Zero length in second dimension of array");
            }

            destOffset += len;

            if (dest == null)
            {
                dest = new T[arrLen, arrLen2];
            }
            else if (dest.Length != arrLen * arrLen2)
            {
                // Here too, a new array with the stored dimensions replaces the old one only in
                // variable mode and only when the structure is not IsNV.
                if (false == Structure.IsNV && false == bUseFixedOffsets) // Wipe out the existing array if it isn't the same size
                    dest = new T[arrLen, arrLen2];
                else
                    throw new CresException("Destination Length mismatch");                  
            }
            int singleSize = Marshal.SizeOf(dest[0, 0]);
            int blockSize = (singleSize * arrLen * arrLen2);

            destOffset += blockSize;

            Buffer.BlockCopy(source, srcOffset + 8, dest, 0, blockSize);
        }

        /// <summary>
        /// Serializes a two-dimensional array into a buffer sized exactly for it.
        /// </summary>
        internal static byte[] ConvertToByteArray<T>(this SplusStructureBase Structure, T[,] arr)
        {
            byte[] retVal = null;
            int l = 0;
            return ConvertToByteArray(Structure, arr, ref retVal, 0, ref l);
        }

        /// <summary>
        /// Writes the two dimensions as UInt32 and then the elements in row-major order at offset.
        /// finalArrayLen becomes the element bytes plus 8. The method returns null for an empty
        /// array, and also returns null without writing when byteArr is too short, with
        /// finalArrayLen already set.
        /// </summary>
        internal static byte[] ConvertToByteArray<T>(this SplusStructureBase Structure, T[,] arr, ref byte[] byteArr, int offset, ref int finalArrayLen)
        {
            // The emptiness check comes first because the size sample arr[0, 0] would throw on an
            // empty array.
            if (arr.Length == 0)
            {
                return null;
            }
            var tVal = arr[0, 0];
            int numElements = arr.Length;
            int byteLen = numElements * Marshal.SizeOf(tVal);
            finalArrayLen = byteLen + 8;

            if (byteArr == null)
            {
                byteArr = new byte[finalArrayLen];
            }
            else if (byteArr.Length < finalArrayLen + offset)
            {
                return null;
            }

            UInt32 tempLen = (UInt32)arr.GetLength(0);
            UInt32 tempLen2 = (UInt32)arr.GetLength(1);

            Buffer.BlockCopy(BitConverter.GetBytes(tempLen), 0, byteArr, offset, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(tempLen2), 0, byteArr, offset + 4, 4);
            Buffer.BlockCopy(arr, 0, byteArr, offset + 8, byteLen);
            return byteArr;
        }

        /// <summary>
        /// Serializes a string array into a buffer sized exactly for it.
        /// </summary>
        internal static byte[] ConvertToByteArray(this SplusStructureBase Structure, CrestronString[] arr, bool shouldUseFixedOffsets)
        {
            byte[] pReturnValue = null;
            int localLen = 0;
            return ConvertToByteArray(Structure, arr, ref pReturnValue, 0, shouldUseFixedOffsets, ref localLen);
        }

        /// <summary>
        /// Predicts the bytes the CrestronString branch of the value writer will emit for one
        /// string, so that a string array's total can be known before writing. For example, ASCII
        /// "abc" with MaxCapacity 10 gives 4 + 4 + 10 = 18 with fixed offsets and 11 without. A
        /// UTF-16 "abc" in variable mode gives 4 + 4 + 6 = 14. Strings with any other encoding
        /// count as 0.
        /// </summary>
        private static int GetSizeOfCrestronStringAsBytes(CrestronString stringToCheck, bool useFixedOffsets)
        {
            int returnValue = 0;
            if (stringToCheck.StringEncoding == CrestronStringEncoding.eEncodingASCII)
            {
                byte[] encoding = BitConverter.GetBytes((uint)stringToCheck.StringEncoding);
                byte[] allChars = Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetBytes(stringToCheck.Value.ToString()); // change to binary encoding to map ANSI to 0-255
                // The fixed slot is MaxCapacity bytes. Text longer than the slot is cut to it by
                // the Math.Min below.
                int idx = (useFixedOffsets == true) ? stringToCheck.MaxCapacity : allChars.Length;
                int numChars = Math.Min(idx, allChars.Length);
                byte[] numCharsAsBytes = BitConverter.GetBytes(numChars);
                returnValue = encoding.Length + numCharsAsBytes.Length + idx;
            }
            else if (stringToCheck.StringEncoding == CrestronStringEncoding.eEncodingUTF16)
            {
                byte[] encoding = BitConverter.GetBytes((uint)stringToCheck.StringEncoding);
                byte[] allChars = Encoding.Unicode.GetBytes(stringToCheck.Value.ToString()); // UTF-16
                byte[] numCharsAsBytes = BitConverter.GetBytes(allChars.Length);
                if (useFixedOffsets == true)
                {
                    returnValue = (int)(encoding.Length + numCharsAsBytes.Length + stringToCheck.MaxCapacity * CrestronString.NUM_UNICODE_UNITS_IN_CHAR);    
                }
                else
                {
                    returnValue = encoding.Length + numCharsAsBytes.Length + allChars.Length;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Writes a 4-byte string count and then each string in turn at offset, sizing the buffer
        /// from the per-string predictions. It returns null without writing when a supplied buffer
        /// is too short past offset.
        /// </summary>
        internal static byte[] ConvertToByteArray(this SplusStructureBase Structure, CrestronString[] arr, ref byte[] retval, int offset, bool shouldUseFixedOffsets, ref int finalArrayLen)
        {
            finalArrayLen = 0;
            foreach (CrestronString crestStr in arr)
            {
                finalArrayLen += GetSizeOfCrestronStringAsBytes(crestStr, shouldUseFixedOffsets);
            }
            finalArrayLen += 4; //this value is required to hold the number of strings present in the array
            if (retval == null)
            {
                retval = new byte[finalArrayLen];
            }
            else if (retval.Length < finalArrayLen + offset)
            {
                return null;
            }
            int currOffset = offset;
            int valLen = 0;
            // The count goes through the Int32 path, so valLen becomes 4 and the first string
            // starts right after it.
            ConvertToByteArray(Structure, arr.Length, ref retval, currOffset, shouldUseFixedOffsets, ref valLen);
            currOffset += valLen;
            foreach (CrestronString crestStr in arr)
            {
                // Each string is written at the running offset, and valLen moves the cursor by
                // that string's encoded length.
                ConvertToByteArray(Structure, crestStr, ref retval, currOffset, shouldUseFixedOffsets, ref valLen);
                currOffset += valLen;
            }
            return retval;
        }

        /// <summary>
        /// Serializes a one-dimensional array into a buffer sized exactly for it.
        /// </summary>
        internal static byte[] ConvertToByteArray<T>(this SplusStructureBase Structure, T[] arr)
        {
            byte[] retVal = null;
            int l = 0;
            return ConvertToByteArray(Structure, arr, ref retVal, 0, ref l);
        }

        /// <summary>
        /// Writes a UInt32 element count and then the raw element bytes at offset. finalArrayLen
        /// becomes the element bytes plus 4, so 3 Int32 values need 16 bytes. The method returns
        /// null for an empty array, and also returns null without writing when byteArr is too
        /// short.
        /// </summary>
        internal static byte[] ConvertToByteArray<T>(this SplusStructureBase Structure, T[] arr, ref byte[] byteArr, int offset, ref int finalArrayLen)
        {
            if (arr.Length == 0)
            {
                return null;
            }
            var tVal = arr[0];
            UInt32 numElements = (UInt32) arr.Length;
            Int32 byteLen = (Int32)(numElements * Marshal.SizeOf(tVal));
            finalArrayLen = byteLen + 4;

            if (byteArr == null)
            {
                byteArr = new byte[finalArrayLen];
            }
            else if (byteArr.Length < finalArrayLen + offset)
            {
                return null;
            }

            Buffer.BlockCopy(BitConverter.GetBytes(numElements), 0, byteArr, offset, 4);
            Buffer.BlockCopy(arr, 0, byteArr, offset + 4, byteLen);
            return byteArr;
        }

        /// <summary>
        /// Serializes a single value into a new buffer with no starting offset.
        /// </summary>
        internal static byte[] ConvertToByteArray<T>(this SplusStructureBase Structure, T val, bool shouldUseFixedOffsets)
        {
            byte[] retVal = null;
            int l = 0;
            return ConvertToByteArray(Structure, val, ref retVal, 0, shouldUseFixedOffsets, ref l);
        }

        /// <summary>
        /// Encodes val at offset according to its runtime type name and reports the bytes written
        /// in finalArrayLen. When retval is null, scalars return a buffer of just their bytes and
        /// strings get a buffer sized finalArrayLen + offset. Arrays are handed to the array
        /// writers.
        /// </summary>
        internal static byte[] ConvertToByteArray<T>(this SplusStructureBase Structure, T val, ref byte[] retval, int offset, bool shouldUseFixedOffsets, ref int finalArrayLen)
        {
            Type typeToConvert = val.GetType();
            IFormatProvider format = new System.Globalization.CultureInfo("en-US", true);

            switch (typeToConvert.Name)
            {
                case "UInt16":
                    {
                        UInt16 tempVal = 0;
                        tempVal = (UInt16)Convert.ChangeType(val, typeof(UInt16), format);
                        byte[] getValAsBytes = BitConverter.GetBytes(tempVal);
                        finalArrayLen = getValAsBytes.Length;
                        if (retval == null)
                        {
                            // With no target buffer, the freshly produced bytes themselves become
                            // the result.
                            retval = getValAsBytes;
                        }
                        else
                        {
                            // A too-short target yields null with nothing written, while
                            // finalArrayLen still reports the 2 bytes.
                            if (retval.Length < offset + getValAsBytes.Length)
                            {
                                return null;
                            }
                            Buffer.BlockCopy(getValAsBytes, 0, retval, offset, getValAsBytes.Length);
                        }
                        return retval;
                    }
                    
                case "UInt32":
                    {
                        UInt32 tempVal = 0;
                        tempVal = (UInt32)Convert.ChangeType(val, typeof(UInt32), format);
                        byte[] getValAsBytes = BitConverter.GetBytes(tempVal);
                        finalArrayLen = getValAsBytes.Length;
                        if (retval == null)
                        {
                            retval = getValAsBytes;
                        }
                        else
                        {
                            if (retval.Length < offset + getValAsBytes.Length)
                                return null;

                            Buffer.BlockCopy(getValAsBytes, 0, retval, offset, getValAsBytes.Length);
                        }
                        
                        return retval;
                    }

                case "Int16":
                    {
                        Int16 tempVal = 0;
                        tempVal = (Int16)Convert.ChangeType(val, typeof(Int16), format);
                        byte[] getValAsBytes = BitConverter.GetBytes(tempVal);
                        finalArrayLen = getValAsBytes.Length;
                        if (retval == null)
                        {
                            retval = getValAsBytes;
                        }
                        else
                        {
                            if (retval.Length < offset + getValAsBytes.Length)
                                return null;

                            Buffer.BlockCopy(getValAsBytes, 0, retval, offset, getValAsBytes.Length);
                        }
                        
                        return retval;
                    }

                case "Int32":
                    {
                        Int32 tempVal = 0;
                        tempVal = (Int32)Convert.ChangeType(val, typeof(Int32), format);
                        byte[] getValAsBytes = BitConverter.GetBytes(tempVal);
                        finalArrayLen = getValAsBytes.Length;
                        if (retval == null)
                        {
                            retval = getValAsBytes;
                        }
                        else
                        {
                            if (retval.Length < offset + getValAsBytes.Length)
                            {
                                return null;
                            }
                            Buffer.BlockCopy(getValAsBytes, 0, retval, offset, getValAsBytes.Length);
                        }
                        return retval;
                    }

                case "UInt16[]":
                    {
                        UInt16[] tempVal = (UInt16[])Convert.ChangeType(val, typeof(UInt16[]), format);
                        return ConvertToByteArray(Structure, tempVal, ref retval, offset, ref finalArrayLen);
                    }

                case "Int16[]":
                    {
                        Int16[] tempVal = (Int16[])Convert.ChangeType(val, typeof(Int16[]), format);
                        return ConvertToByteArray(Structure, tempVal, ref retval, offset, ref finalArrayLen);
                    }

                case "UInt32[]":
                    {
                        UInt32[] tempVal = (UInt32[])Convert.ChangeType(val, typeof(UInt32[]), format);
                        return ConvertToByteArray(Structure, tempVal, ref retval, offset, ref finalArrayLen);
                    }

                case "Int32[]":
                    {
                        Int32[] tempVal = (Int32[])Convert.ChangeType(val, typeof(Int32[]), format);
                        return ConvertToByteArray(Structure, tempVal, ref retval, offset, ref finalArrayLen);
                    }

                case "UInt16[,]":
                    {
                        UInt16[,] tempVal = (UInt16[,])Convert.ChangeType(val, typeof(UInt16[,]), format);
                        return ConvertToByteArray(Structure, tempVal, ref retval, offset, ref finalArrayLen);
                    }

                case "Int16[,]":
                    {
                        Int16[,] tempVal = (Int16[,])Convert.ChangeType(val, typeof(Int16[,]), format);
                        return ConvertToByteArray(Structure, tempVal, ref retval, offset, ref finalArrayLen);
                    }

                case "UInt32[,]":
                    {
                        UInt32[,] tempVal = (UInt32[,])Convert.ChangeType(val, typeof(UInt32[,]), format);
                        return ConvertToByteArray(Structure, tempVal, ref retval, offset, ref finalArrayLen);
                    }

                case "Int32[,]":
                    {
                        Int32[,] tempVal = (Int32[,])Convert.ChangeType(val, typeof(Int32[,]), format);
                        return ConvertToByteArray(Structure, tempVal, ref retval, offset, ref finalArrayLen);
                    }

                case "CrestronString":
                    {
                        // The ASCII-tagged branch writes the code-page bytes. The UTF-16 branch
                        // writes Encoding.Unicode bytes. Both put the encoding enum's numeric
                        // value first, followed by a byte count.
                        CrestronString tempCStr = (CrestronString)Convert.ChangeType(val, typeof(CrestronString), format);

                        if (tempCStr.StringEncoding == CrestronStringEncoding.eEncodingASCII)
                        {
                            byte[] encoding = BitConverter.GetBytes((uint)tempCStr.StringEncoding);
                            byte[] allChars = Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetBytes(tempCStr.Value.ToString());
                            // With fixed offsets the slot is MaxCapacity bytes. The count written
                            // is the shorter of the slot and the text, so longer text is cut at
                            // the slot size.
                            int idx = (shouldUseFixedOffsets == true) ? tempCStr.MaxCapacity : allChars.Length;
                            
                            int numChars = Math.Min(idx, allChars.Length);
                            byte[] numCharsAsBytes = BitConverter.GetBytes(numChars);

                            finalArrayLen = encoding.Length + numCharsAsBytes.Length + idx;
                            
                            if (retval == null)
                            {
                                // Room is kept for offset, so a string can be placed inside a new
                                // buffer at a non-zero position.
                                retval = new byte[finalArrayLen + offset];
                            }
                            else if (retval.Length < finalArrayLen + offset)
                            {
                                throw new CresException("Output byte array smaller than string length");
                            }
                            int curOffset = offset;
                            Buffer.BlockCopy(encoding, 0, retval, curOffset, encoding.Length);
                            curOffset += encoding.Length;
                            Buffer.BlockCopy(numCharsAsBytes, 0, retval, curOffset, numCharsAsBytes.Length);
                            curOffset += numCharsAsBytes.Length;
                            // Only numChars bytes are copied. Slot bytes past the text keep
                            // whatever retval already held, which is zero in a new buffer.
                            if (numChars != 0)
                            {
                                Buffer.BlockCopy(allChars, 0, retval, curOffset, numChars);    
                            }


                            return retval;
                        }

                        if (tempCStr.StringEncoding == CrestronStringEncoding.eEncodingUTF16)
                        {
                            byte[] encoding = BitConverter.GetBytes((uint)tempCStr.StringEncoding);
                            byte[] allChars = Encoding.Unicode.GetBytes(tempCStr.Value.ToString()); // UTF-16
                            // The UTF-16 count is a byte count, and the copy at the end of this
                            // branch writes all of those bytes.
                            byte[] numCharsAsBytes = BitConverter.GetBytes(allChars.Length);

                            if (shouldUseFixedOffsets == true)
                            {
                                // The fixed UTF-16 slot is MaxCapacity × NUM_UNICODE_UNITS_IN_CHAR
                                // bytes plus the 8-byte header, mirroring the reader's step.
                                finalArrayLen = (int)(encoding.Length + numCharsAsBytes.Length + tempCStr.MaxCapacity * CrestronString.NUM_UNICODE_UNITS_IN_CHAR);    
                            }
                            else
                            {
                                finalArrayLen = encoding.Length + numCharsAsBytes.Length + allChars.Length;
                            }
                            
                            if (retval == null)
                            {
                                retval = new byte[finalArrayLen + offset];
                            }
                            else if (retval.Length < finalArrayLen + offset)
                            {
                                throw new CresException("Byte array smaller than string length");
                            }

                            int curOffset = offset;
                            Buffer.BlockCopy(encoding, 0, retval, curOffset, encoding.Length);
                            curOffset += encoding.Length;
                            Buffer.BlockCopy(numCharsAsBytes, 0, retval, curOffset, numCharsAsBytes.Length);
                            curOffset += numCharsAsBytes.Length;
                            Buffer.BlockCopy(allChars, 0, retval, curOffset, allChars.Length);

                            return retval;
                        }

                        // A string whose encoding is neither of the two handled ones cannot be
                        // serialized.
                        throw new CresException("Invalid encoding type encountered");
                    }

                case "CrestronString[]":
                    {
                        CrestronString[] tempArrCStr = (CrestronString[])Convert.ChangeType(val, typeof(CrestronString[]), format);
                        // String arrays are passed with the fixed-offset flag, because each
                        // string's slot size depends on it.
                        return ConvertToByteArray(Structure, tempArrCStr, ref retval, offset, shouldUseFixedOffsets, ref finalArrayLen);
                    }

                default:
                    {
                        // Unsupported runtime types, including nested structures, are rejected
                        // here. Structures are handled by the structure-level writer instead.
                        throw new CresException("Converstion for this type not supported yet");
                    }
            }
        }
    }
}
