/*
 * Exercises the S+ library in-process, without starting the manager: string functions, byte and
 * bit access, integer maths, and byte serialization of string arrays and structures. BareModule
 * gives every test string an owning module and exposes two ConvertToByteArray overloads.
 * TestNvram, TestPoint and TestRoute are structures whose fields carry SplusStructAttribute, and
 * every test fills their attribute lists before converting. LibraryJobModule also writes and reads
 * TestNvram in its files job.
 */
using System.Text;
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusObjects;
using Xunit;

namespace SplusManager.Tests
{
    /// <summary>A module with no signals, owner of the strings under test.</summary>
    public class BareModule : SplusObject
    {
        public BareModule() : base("bare", "B1", CrestronStringEncoding.eEncodingASCII) { }

        public byte[] Bytes(CrestronString[] strings)
        {
            return ConvertToByteArray(strings);
        }

        public byte[] Bytes(SplusStructureBase[] structures, byte[] buffer)
        {
            int length = 0;
            // The offset 0 and flag false are fixed for the test callers, and the length that
            // comes back is ignored.
            return ConvertToByteArray(structures, ref buffer, 0, false, ref length);
        }
    }

    public class TestNvram : SplusStructureBase
    {
        [SplusStructAttribute(0, false, true)] public ushort Count;
        [SplusStructAttribute(1, false, true)] public int Total;
        [SplusStructAttribute(2, false, true)] public CrestronString Name;

        public TestNvram(SplusObject owner) : base(owner)
        {
            // Name is created with capacity 16, which fits the texts the tests store.
            Name = new CrestronString(CrestronStringEncoding.eEncodingASCII, 16, owner);
        }
    }

    public class TestPoint : SplusStructureBase
    {
        [SplusStructAttribute(0, false, true)] public ushort X;

        public TestPoint(SplusObject owner, ushort x) : base(owner)
        {
            X = x;
        }
    }

    public class TestRoute : SplusStructureBase
    {
        /// <summary>
        /// Points is marked true where the other fields use false. The route test checks that
        /// After, which follows this array, reads back in place.
        /// </summary>
        [SplusStructAttribute(0, true, true)] public TestPoint[] Points;
        [SplusStructAttribute(1, false, true)] public ushort After;

        public TestRoute(SplusObject owner) : base(owner)
        {
            // Both the writing and the reading route start with two points, so the reader has
            // slots for the two that were written.
            Points = new[] { new TestPoint(owner, 0), new TestPoint(owner, 0) };
        }
    }

    public class LibraryTests
    {
        /// <summary>
        /// xUnit creates a new test class instance for each test, so each test gets its own module.
        /// </summary>
        private readonly BareModule module = new BareModule();

        private CrestronString Str(string text, int capacity = 64)
        {
            return new CrestronString(text, capacity, module);
        }

        [Fact]
        public void SynevoParsingRunsThroughFunctions()
        {
            // The port tag path of 003: find the tag, cut the port digits out and read them.
            CrestronString buffer = Str("#*PORT12[ok]\r\n");
            // Find gives a 1-based position, and TestForTrue treats a non-zero value as true.
            Assert.True(Functions.TestForTrue(Functions.Find("]\r\n", buffer)));
            Assert.Equal(1, Functions.FindNoCase("#*port", buffer));
            CrestronString temp = Str("", 12);
            // [ is at position 9, so Left takes 8 characters: #*PORT12.
            temp.UpdateValue(Functions.Left(buffer, Functions.Find("[", buffer) - 1));
            Assert.Equal("#*PORT12", temp.ToString());
            // Remove(6, temp) returns the first 6 characters and leaves 12 in temp for Atoi.
            Assert.Equal("#*PORT", Functions.Remove(6, temp).ToString());
            Assert.Equal(12, Functions.Atoi(temp));
            // Removing through the delimiter returns everything up to and including it and leaves
            // buffer empty.
            Assert.Equal("#*PORT12[ok]\r\n", Functions.Remove("]\r\n", buffer).ToString());
            Assert.Equal("", buffer.ToString());
        }

        [Fact]
        public void FunctionsEdgeCases()
        {
            CrestronString text = Str("abc-42x7");
            Assert.Equal(0, Functions.Find("z", text));
            Assert.False(Functions.TestForTrue(0));
            // Atoi gives 42 for -42: the minus sign is skipped and parsing stops at x, so the 7 is
            // never read.
            Assert.Equal(42, Functions.Atoi(text));
            Assert.Equal(0, Functions.Atoi(Str("none")));
            Assert.Equal("abc-42x7", Functions.Left(text, 50).ToString());
            // A missing delimiter returns empty and leaves the text as it was.
            Assert.Equal("", Functions.Remove("q", text).ToString());
            Assert.Equal("abc-42x7", text.ToString());
            Assert.Equal("\u00ff", Functions.Chr(255).ToString());
            Functions.ClearBuffer(text);
            Assert.Equal(0, text.Len());
        }

        [Fact]
        public void StringExtensionsFindFromPositionAndCapacity()
        {
            CrestronString text = Str("one,two,three", 13);
            // Searching from position 5 passes the comma at 4 and finds the one at 8. Position 14
            // is past the 13 characters and gives 0.
            Assert.Equal(8, text.Find(",", 5));
            Assert.Equal(0, text.Find(",", 14));
            // The last t is at 9, in three.
            Assert.Equal(9, text.ReverseFind("t"));
            Assert.Equal("two", text.Mid(5, 3).ToString());
            Assert.Equal("ree", text.Right(3).ToString());
            Assert.Equal("ONE,TWO,THREE", text.Upper().ToString());
            Assert.Equal((int)CrestronStringFunctionReturnValues.eReturnValueSizeIsNegative, text.ResizeString(-1));
            // Shrinking below the 13 characters held reports truncation. GetC then reads o, the
            // first character of what is left.
            Assert.Equal((int)CrestronStringFunctionReturnValues.eReturnValueDataTruncated, text.ResizeString(4));
            Assert.Equal((ushort)'o', text.GetC());
        }

        [Fact]
        public void ByteBitAndSetByte()
        {
            CrestronString text = Str("AB");
            Assert.Equal((ushort)'B', module.Byte(text, 2));
            // Positions are 1-based: reading past the end gives 65535, as does writing at position
            // 0 below.
            Assert.Equal((ushort)65535, module.Byte(text, 3));
            Assert.Equal((ushort)1, module.Bit(text, 1, 0));   // 'A' = 0x41
            Assert.Equal((ushort)0, module.Bit(text, 1, 1));
            Assert.Equal((ushort)1, module.Bit(text, 1, 9));   // bit 1 of 'B' = 0x42
            // SetByte returns 0 when it stores the byte.
            Assert.Equal((ushort)0, module.SetByte(text, 1, 'Z'));
            Assert.Equal("ZB", text.ToString());
            Assert.Equal((ushort)65535, module.SetByte(text, 0, 'Z'));
        }

        [Fact]
        public void SetStringReportsPaddingAndOverflow()
        {
            CrestronString dest = Str("abcdef", 8);
            // At position 2 the two characters replace b and c, and the result is the string's
            // length, 6.
            Assert.Equal(6, module.SetString(Str("XY"), 2, dest));
            Assert.Equal("aXYdef", dest.ToString());
            // Position 0 is out of range and gives a negative result.
            Assert.Equal(-8, module.SetString(Str("XY"), 0, dest));
            CrestronString shortDest = Str("ab", 8);
            // Writing past the end pads the gap with spaces: Q at position 5 gives ab, two spaces
            // and Q, with a negative result.
            Assert.Equal(-3, module.SetString(Str("Q"), 5, shortDest));
            Assert.Equal("ab  Q", shortDest.ToString());
            // 1234 at position 6 would need 9 characters, so capacity 8 keeps only 123, and the
            // result is negative again.
            Assert.Equal(-5, module.SetString(Str("1234"), 6, shortDest));
            Assert.Equal("ab  Q123", shortDest.ToString());
        }

        [Fact]
        public void DivideAndModByZeroGiveZero()
        {
            // 7 divided by 2 truncates to 3, and a zero divisor returns 0 instead of throwing.
            Assert.Equal(3, module.Divide(7, 2));
            Assert.Equal(0, module.Divide(7, 0));
            Assert.Equal(1u, module.Mod(7u, 2u));
            Assert.Equal(0u, module.Mod(7u, 0u));
        }

        [Fact]
        public void StringsCopyCompareRemoveAndAppend()
        {
            // Strings holding the same text are equal, and hash alike.
            CrestronString copy = new CrestronString(Str("abcdef").Mid(2, 3));
            Assert.True(Str("bcd").Equals(copy));
            Assert.Equal(Str("bcd").GetHashCode(), copy.GetHashCode());
            Assert.False(Str("bce").Equals(copy));

            StringOutput output = new StringOutput(1, module);
            // A string output that was never set compares equal to an empty string through both ==
            // and !=.
            Assert.True(output == Str(""));
            Assert.False(output != Str(""));

            CrestronString unowned = new CrestronString("abc", 10, null);
            // Removing 5 characters from a 3-character string returns empty and leaves the text
            // untouched.
            Assert.Equal("", unowned.Remove(5, false).ToString());
            Assert.Equal("abc", unowned.ToString());

            CrestronString limited = new CrestronString("abc", 10, null);
            // A MaxCapacity of 5, below the capacity of 10, cuts the append off at 5 characters.
            limited.MaxCapacity = 5;
            limited.AppendValue(new StringBuilder("defgh"));
            Assert.Equal("abcde", limited.ToString());

            // A value longer than a buffer input keeps its newest characters.
            BufferInput buffer = new BufferInput(0, 5, module);
            buffer.Value = new StringBuilder("ab");
            buffer.Value = new StringBuilder("0123456789");
            // 0123456789 written into a 5-character buffer keeps 56789 and replaces the earlier
            // ab.
            Assert.Equal("56789", buffer.ToString());
        }

        [Fact]
        public void ArraysAndStructureArraysSerializeEachElement()
        {
            byte[] strings = module.Bytes(new[] { Str("ab"), Str("c") });
            // The bytes start with the element count 2 as a four-byte little-endian value. Each
            // string's characters follow its four-byte length: 2 before ab and 1 before c.
            Assert.Equal(new byte[] { 2, 0, 0, 0, 1, 0, 0, 0, 2, 0, 0, 0, (byte)'a', (byte)'b', 1, 0, 0, 0, 1, 0, 0, 0, (byte)'c' }, strings);

            TestPoint[] points = { new TestPoint(module, 1), new TestPoint(module, 2) };
            foreach (TestPoint point in points)
                point.PopulateCustomAttributeList(false);
            // The X values 1 and 2 appear as little-endian ushorts after a four-byte header.
            Assert.Equal(new byte[] { 8, 0, 0, 0, 1, 0, 2, 0 }, module.Bytes(points, new byte[8]));

            // Packed layout: the field after a structure array is read where it was written.
            TestRoute route = new TestRoute(module) { After = 77 };
            route.Points[1].X = 5;
            route.PopulateCustomAttributeList(false);
            // The writer and the reader both pass false, just as the round trip below passes true
            // on both sides.
            byte[] bytes = route.ConvertToByteArray(false);
            TestRoute read = new TestRoute(module);
            read.PopulateCustomAttributeList(false);
            read.ConvertFromByteArray(bytes, false);
            Assert.Equal((ushort)5, read.Points[1].X);
            Assert.Equal((ushort)77, read.After);
        }

        [Fact]
        public void StructureRoundTripsThroughBytes()
        {
            TestNvram source = new TestNvram(module) { Count = 7, Total = -123456 };
            source.Name.UpdateValue("living room");
            source.PopulateCustomAttributeList(true);
            // The same flag, true, is used to write and to read, and Total checks that a negative
            // int survives the trip.
            byte[] bytes = source.ConvertToByteArray(true);

            TestNvram copy = new TestNvram(module);
            copy.PopulateCustomAttributeList(true);
            copy.ConvertFromByteArray(bytes, true);
            Assert.Equal((ushort)7, copy.Count);
            Assert.Equal(-123456, copy.Total);
            Assert.Equal("living room", copy.Name.ToString());
        }
    }
}
