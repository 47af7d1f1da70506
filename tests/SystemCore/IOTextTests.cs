/*
 * Round-trip and format tests for the SystemCore serialization and text helpers. A Save object
 * sends every field through SimplifyIO.Data against either a writer or a reader, so one method
 * both saves and loads. The bytes it writes are read back by a plain reader, which refills the
 * fields, and by a debug reader, which compares them with the fields already set. The other tests
 * check the compact integer encoding, XML comparison, string encryption, and how numbers, colours,
 * vectors, enums and expressions are formatted and parsed.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Ixretec.SystemCore;
using UnityEngine;
using Xunit;
using BinaryReader = Ixretec.SystemCore.BinaryReader;
using BinaryWriter = Ixretec.SystemCore.BinaryWriter;
using StringBuilder = Ixretec.SystemCore.StringBuilder;

namespace SystemCoreTests
{
    public class IOTextTests
    {
        public enum Terrain { NONE = -1, GRASS, DESERT, HILL }

        /// <summary>
        /// Each field starts with a non-default value, including a null string and a SetList whose
        /// initializer is out of order, so a load into a differently filled object shows whether
        /// each field was really read.
        /// </summary>
        class Save : SimplifyIO.ListMember
        {
            public int iCount = -7;
            public string zName = "Rome";
            public string zNull = null;
            public Terrain eTerrain = Terrain.HILL;
            public List<int> aiValues = new List<int> { 3, -1, 300 };
            public SetList<PairStruct<Terrain, int>> pairs = new SetList<PairStruct<Terrain, int>> { PairStruct.Create(Terrain.HILL, 1), PairStruct.Create(Terrain.GRASS, 2) };
            public DictionaryList<string, string> names = new DictionaryList<string, string> { { "b", "2" }, { "a", "1" } };

            /// <summary>
            /// Reads and writes happen in this order, so a load must call the members in the same
            /// order as the save that wrote the stream.
            /// </summary>
            public void Data(object stream)
            {
                SimplifyIO.Data(stream, ref iCount);
                SimplifyIO.Data(stream, ref zName);
                SimplifyIO.Data(stream, ref zNull);
                SimplifyIO.Data(stream, ref eTerrain);
                SimplifyIO.Data(stream, ref aiValues);
                SimplifyIO.Data(stream, ref pairs);
                SimplifyIO.Data(stream, ref names);
            }
        }

        /// <summary>
        /// Serializes a Save into a byte array that the tests feed back through the readers.
        /// </summary>
        static byte[] Write(Save save)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, true))
                save.Data(writer);
            return stream.ToArray();
        }

        [Fact]
        public void SimplifyIORoundTripsAndDebugReaderChecksAgainstState()
        {
            var bytes = Write(new Save());
            // Every field here differs from what was saved: the collections are null and zNull is
            // not. Each assertion below therefore shows the read replaced the value rather than
            // leaving it.
            var loaded = new Save { iCount = 0, zName = null, zNull = "x", eTerrain = Terrain.NONE, aiValues = null, pairs = null, names = null };
            loaded.Data(new BinaryReader(new MemoryStream(bytes)));
            Assert.Equal(-7, loaded.iCount);
            Assert.Equal("Rome", loaded.zName);
            Assert.Null(loaded.zNull);
            Assert.Equal(Terrain.HILL, loaded.eTerrain);
            Assert.Equal(new[] { 3, -1, 300 }, loaded.aiValues);
            // The expected order puts GRASS,2 before HILL,1, which is the reverse of the order in
            // the initializer.
            Assert.Equal(new[] { PairStruct.Create(Terrain.GRASS, 2), PairStruct.Create(Terrain.HILL, 1) }, loaded.pairs);
            Assert.Equal("1", loaded.names["a"]);

            // A debug reader over matching state reads through without throwing. Once eTerrain
            // holds DESERT instead of the saved HILL, the same bytes make it throw
            // BinaryReaderException.
            new Save().Data(new DebugBinaryReader(new MemoryStream(bytes)));
            var changed = new Save { eTerrain = Terrain.DESERT };
            Assert.Throws<BinaryReaderException>(() => changed.Data(new DebugBinaryReader(new MemoryStream(bytes))));
        }

        [Fact]
        public void BinaryWriterStoresSmallIntsInOneByte()
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, true))
            {
                writer.Write(-1);
                writer.Write(126);
                writer.Write(127);
            }
            // The expected bytes show -1 and 126 take one byte each, as 0 and 127. 127 takes two
            // bytes, 128 and 1.
            Assert.Equal(new byte[] { 0, 127, 128, 1 }, stream.ToArray());
        }

        [Fact]
        public void XmlCompareFindsDifferencesAndEncryptionRoundTrips()
        {
            var a = new XmlDocument();
            a.LoadXml("<Root><Entry zType=\"A\"><Value>1</Value></Entry></Root>");
            var b = new XmlDocument();
            b.LoadXml("<Root><Entry zType=\"A\"><Value>2</Value></Entry></Root>");
            // A deep clone compares equal to its source, but changing the inner Value text from 1
            // to 2 makes the documents differ.
            Assert.True(a.AreEqual(a.CloneNode(true)));
            Assert.False(a.AreEqual(b));
            // Repeated names: each child is matched with the next unmatched one of its name
            var c = new XmlDocument();
            c.LoadXml("<Root><Item a=\"1\" b=\"2\"/><Item a=\"3\"/></Root>");
            var d = new XmlDocument();
            d.LoadXml("<Root><Item b=\"2\" a=\"1\"/><Item a=\"3\"/></Root>");
            Assert.True(c.AreEqual(d));
            // An element whose content matches still differs by its own attributes
            d.LoadXml("<Root><Item a=\"1\" b=\"2\"/><Item a=\"4\"/></Root>");
            Assert.False(c.AreEqual(d));
            Assert.Equal("Value", a.DocumentElement.FindChild("Entry").FindChild("Value").Name);
            // Each difference is a path with the local and the new value. The changed Value
            // element gives a path starting Root/Entry/Value.
            var differences = new List<(string path, string localValue, string newValue)>();
            a.GetDifferences(b, differences);
            Assert.Contains(differences, d => d.path.StartsWith("Root/Entry/Value"));

            // The encrypted text differs from the input, and Decrypt restores it exactly.
            string secret = EncryptionUtilities.Encrypt("turn 12");
            Assert.NotEqual("turn 12", secret);
            Assert.Equal("turn 12", EncryptionUtilities.Decrypt(secret));
        }

        [Fact]
        public void TextHelpersFormatAndParse()
        {
            var sb = new StringBuilder();
            sb.Append(-2.5f).Append(' ').Append(3.9996f).Append(' ').Append(0.05f).Append(' ').Append(42);
            // 3.9996 prints as 4 while -2.5 and 0.05 keep their digits, so the float output is
            // rounded and drops trailing zeros.
            Assert.Equal("-2.5 4 0.05 42", sb.ToString());
            // The scope adds its closing text when disposed, so "[b]" plus "x" ends as "[b]x[/b]".
            using (new StringBuilderAppendScope(sb.Clear().Append("[b]"), "[/b]"))
                sb.Append("x");
            Assert.Equal("[b]x[/b]", sb.ToString());

            Assert.Equal("MCMXCIV", 1994.ToRomanNumeral());
            // Zero gives an empty string rather than an exception. Negative input throws, as
            // RuleTests checks.
            Assert.Equal("", 0.ToRomanNumeral());
            // RGBToHex gives six digits and drops alpha. HexToRGBA reads eight digits, so the
            // trailing 40 becomes alpha 64.
            Assert.Equal("FF8000", HTMLColorConverter.RGBToHex(new Color32(255, 128, 0, 255)));
            Assert.Equal(new Color32(255, 128, 0, 64), (Color32)HTMLColorConverter.HexToRGBA("FF800040"));

            Assert.True(ReflectionUtils.TryParseValue("#FF8000", out Color color));
            Assert.Equal(new Color(1, 128 / 255f, 0, 1), color);
            // Three components give an opaque colour with alpha 1.
            Assert.True(ReflectionUtils.TryParseValue("0.5 0.5 0.5", out color));
            Assert.Equal(1, color.a);
            // Two comma-separated numbers fill x and y and leave z at 0.
            Assert.True(ReflectionUtils.TryParseValue("1, 2", out Vector3 vector));
            Assert.Equal(new Vector3(1, 2, 0), vector);
            Assert.True(ReflectionUtils.TryParseValue("4 5 6", out Vector3i vectorInt));
            Assert.Equal(6, vectorInt.z);
            // The comma is taken as a thousands separator, so "1,234.5" parses as 1234.5.
            Assert.True(ReflectionUtils.TryParseValue("1,234.5", out float number));
            Assert.Equal(1234.5f, number);
            var namespaces = new List<Pair<string, string>> { new Pair<string, string>("Tests", "SystemCoreTests.") };
            // The pair supplies "SystemCoreTests.", which with the given text forms the nested
            // enum's full name. DESERT comes after GRASS (0) in the enum, so the parsed value is
            // 1.
            Assert.True(ReflectionUtils.TryParseValue("IOTextTests+Terrain.DESERT", out int terrain, namespaces));
            Assert.Equal(1, terrain);
            // "TRUE" and "2" count as true but "yes" does not.
            Assert.True(ReflectionUtils.StringToBool("TRUE") && ReflectionUtils.StringToBool("2") && !ReflectionUtils.StringToBool("yes"));

            // On success the error is null and the delegate runs the expression: 4 passes both
            // tests, and 5 fails the evenness test.
            var isLarge = DynamicExpression.ParsePredicate<int>("x > 3 && x % 2 == 0", "x", out string error);
            Assert.Null(error);
            Assert.True(isLarge(4));
            Assert.False(isLarge(5));
            // An unfinished expression gives a null function and a non-null error message.
            Assert.Null(DynamicExpression.ParseFunction<int, int>("x +", "x", out error));
            Assert.NotNull(error);
            // The cached string for 7 is the same instance on each call, not just an equal string.
            Assert.Same(7.ToStringCached(), 7.ToStringCached());
        }
    }
}
