/*
 * Round-trips a small object through the XML helpers: as text, through a stream and through files.
 * The Try methods must return false and leave a null result for malformed text or a missing file
 * rather than throw. Writing a shorter document over a longer file must leave nothing of the old
 * one behind.
 */
using System;
using System.IO;
using System.Text;
using Daltetia.Xml;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>Daltetia.Xml: settings and documents written as XML to text or files and read back.</summary>
    public class XmlTests
    {
        /// <summary>
        /// Sample holds a string, a double and an int array, the three kinds of member the round
        /// trips compare.
        /// </summary>
        public class Sample
        {
            public string Name { get; set; }
            public double Gain { get; set; }
            public int[] Taps { get; set; }
        }

        /// <summary>
        /// Sample has no equality of its own, so the comparison goes member by member; Assert.Equal
        /// compares the arrays element by element.
        /// </summary>
        static void AssertSame(Sample expected, Sample actual)
        {
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(expected.Gain, actual.Gain);
            Assert.Equal(expected.Taps, actual.Taps);
        }

        [Fact]
        public void Text_round_trips_and_bad_xml_is_refused_without_throwing()
        {
            var sample = new Sample { Name = "Front left", Gain = -3.5, Taps = new[] { 1, 2, 3 } };

            // The serialized result is read back both as it is and through ToString, so both ways
            // of passing text are checked.
            var text = XmlString.Serialize(sample);
            AssertSame(sample, XmlString.Deserialize<Sample>(text));
            AssertSame(sample, XmlString.Deserialize<Sample>(text.ToString()));
            // The stream is disposed once the file reader has consumed it.
            using (var stream = XmlString.Serialize(sample, Encoding.UTF8))
                AssertSame(sample, XmlFile.Deserialize<Sample>(stream));

            // The Name element is never closed, so the document is malformed.
            Assert.False(XmlString.TryDeserialize("<Sample><Name>x</Sample>", out Sample broken));
            Assert.Null(broken);
            Assert.False(XmlString.TryDeserialize(new StringBuilder("not xml"), out broken));
        }

        [Fact]
        public void File_round_trips_and_a_shorter_document_replaces_a_longer_one_whole()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            // The long name and the 100 zero taps make this file much larger than the shorter
            // sample's.
            var longer = new Sample { Name = new string('n', 500), Gain = 1, Taps = new int[100] };
            var shorter = new Sample { Name = "s", Gain = 2 };

            XmlFile.Serialize(longer, file);
            AssertSame(longer, XmlFile.Deserialize<Sample>(file));

            // Any bytes of the longer document left past the end of the shorter one would break
            // this read.
            XmlFile.Serialize(shorter, file);
            Assert.True(XmlFile.TryDeserialize(file, out Sample read));
            AssertSame(shorter, read);

            // The SerializeTo extension method is checked the same way, longer first and then
            // shorter.
            longer.SerializeTo(file);
            shorter.SerializeTo(file);
            AssertSame(shorter, XmlFile.Deserialize<Sample>(file));

            // A file that does not exist gives false and a null result rather than an exception.
            Assert.False(XmlFile.TryDeserialize(file + ".missing", out read));
            Assert.Null(read);
        }
    }
}
