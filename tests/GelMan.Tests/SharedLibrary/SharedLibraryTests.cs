/*
 * Tests the shared library helpers. PrivateProfileManager keeps typed values in an XML file,
 * rejecting other file versions and unknown nodes, and PrivateProfile raises change events and
 * clones. The remaining tests cover Matrix growth and persistence, the Statistics and Search
 * helpers, and the General string checks. File tests write to a GUID-named temp file and delete it
 * in finally.
 */
using System;
using System.IO;
using System.Xml;
using SELVEZA.SharedLibrary.General;
using SELVEZA.SharedLibrary.Storage;
using Xunit;

namespace GelMan.Tests.SharedLibrary
{
    public class SharedLibraryTests
    {
        private enum Mode { Off, On }

        [Fact]
        public void ProfileValuesSurviveTheXmlFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                PrivateProfileManager writer = new PrivateProfileManager(path);
                writer.SetProperty("Count", 42);
                writer.SetProperty("Gain", 1.25);
                writer.SetProperty("Enabled", true);
                writer.SetProperty("Mode", Mode.On);
                writer.SetProperty("Bins", new[] { 1, 2, 4 });
                writer.SetProperty("Name", "EtBr");
                // Save writes the file; a second manager on the same path must read every value
                // back with its type.
                writer.Save();

                PrivateProfileManager reader = new PrivateProfileManager(path);
                Assert.Equal(42, reader.GetProperty("Count", 0));
                Assert.Equal(1.25, reader.GetProperty("Gain", 0.0));
                Assert.True(reader.GetProperty("Enabled", false));
                Assert.Equal(Mode.On, reader.GetProperty("Mode", Mode.Off));
                Assert.Equal(new[] { 1, 2, 4 }, reader.GetProperty("Bins", new int[0]));
                Assert.Equal("EtBr", reader.GetProperty("Name", ""));
                // A missing key with no default gives null.
                Assert.Null(reader.GetProperty("Missing"));
                Assert.Equal(7, reader.GetProperty("Missing", 7));
                // After the lookup with default 7, the lookup without a default also gives 7, so
                // the default was stored as the value.
                Assert.Equal(7, reader.GetProperty("Missing"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ProfileReadsBackNumbersWrittenWithAnExponent()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                PrivateProfileManager writer = new PrivateProfileManager(path);
                writer.SetProperty("Tiny", 1e-5);
                writer.SetProperty("Huge", 1.5e20);
                // Values in exponent form must read back both before saving and after the text
                // round trip.
                Assert.Equal(1e-5, writer.GetProperty("Tiny", 0.0));
                writer.Save();

                PrivateProfileManager reader = new PrivateProfileManager(path);
                Assert.Equal(1e-5, reader.GetProperty("Tiny", 0.0));
                Assert.Equal(1.5e20, reader.GetProperty("Huge", 0.0));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ProfileRejectsOtherFileVersionAndUnknownNodes()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                File.WriteAllText(path, "<PrivateProfile fileversion=\"9.9\"><PrivateProfile/></PrivateProfile>");
                // A file version of 9.9 makes loading throw PrivateProfileFileLoadException.
                Assert.Throws<PrivateProfileFileLoadException>(() => new PrivateProfileManager(path));
            }
            finally
            {
                File.Delete(path);
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<PrivateProfile><Other/></PrivateProfile>");
            // A child element other than PrivateProfile makes SetValueFromXmlElement throw.
            Assert.Throws<UnknownPrivateProfileNodeException>(() => new PrivateProfile().SetValueFromXmlElement(doc.DocumentElement));
        }

        [Fact]
        public void ProfileRaisesChangeOnlyForNewValues()
        {
            PrivateProfile profile = new PrivateProfile();
            int changes = 0;
            profile.PropertyChanged += (s, e) => changes++;
            profile.SetProperty("a", 1);
            profile.SetProperty("a", 1);
            profile.SetProperty("a", 2);
            // Setting 1 a second time changes nothing, so three sets raise two events.
            Assert.Equal(2, changes);
            IPrivateProfile copy = profile.Clone();
            profile.RemoveProperty("a");
            // The clone keeps its own copy of "a" after the original removes it.
            Assert.Equal(2, copy.GetProperty("a", 0));
            Assert.Equal(0, profile.GetProperty("a", 0));
        }

        [Fact]
        public void MatrixGrowsAndRoundTripsThroughProfileFile()
        {
            Matrix matrix = new Matrix(2, 2, 0);
            matrix.SetData(1, 1, 5);
            matrix.AddRow(new object[] { 7, 8 });
            // The new column goes in front and is filled with 0, so row 2 {7, 8} becomes {0, 7, 8}
            // and the 5 at (1, 1) moves to (1, 2).
            matrix.InsertColumn(0);
            Assert.Equal(3, matrix.Rows);
            Assert.Equal(3, matrix.Columns);
            Assert.Equal(new object[] { 0, 7, 8 }, matrix.GetRow(2));
            Assert.Equal(5, matrix.GetData(1, 2));
            // Cells of other types, and an empty one, come back as they were.
            matrix.SetRow(0, new object[] { "EtBr", 1.5, null });

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                PrivateProfileManager writer = new PrivateProfileManager(path);
                writer.SetProperty("Grid", matrix);
                writer.Save();
                // The 3 × 3 matrix is only the fallback; the cast works because the stored value
                // comes back as a Matrix.
                Matrix back = (Matrix)new PrivateProfileManager(path).GetProperty("Grid", new Matrix(3, 3));
                Assert.Equal(new object[] { 0, 7, 8 }, back.GetRow(2));
                Assert.Equal(5, back.GetData(1, 2));
                Assert.Equal(new object[] { "EtBr", 1.5, null }, back.GetRow(0));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void StatisticsOfUnsortedData()
        {
            int[] data = { 9, 1, 5, 3, 7 };
            // Sorted {1, 3, 5, 7, 9} has middle 5; the even-sized {1, 2, 6, 8} averages its two
            // middle values, (2 + 6) / 2 = 4.
            Assert.Equal(5, Statistics.Median(data));
            Assert.Equal(4, Statistics.Median(new[] { 8, 2, 6, 1 }));
            Assert.Equal(1, Statistics.Min(data));
            Assert.Equal(9, Statistics.Max(data));
            Assert.Equal(5, Statistics.Mean(data));
            Assert.Equal(25, Statistics.Sum(data));
            // Squared deviations from the mean 5 are 16, 16, 0, 4, 4; their sum 40 over the count
            // 5 gives 8, so this is the population form.
            Assert.Equal(Math.Sqrt(8), Statistics.StdDev(data), 6);
        }

        [Fact]
        public void SearchFindsByKey()
        {
            int[] data = { 4, 8, 15 };
            Assert.Equal(1, Search.IndexOf(data, 8));
            Assert.Equal(-1, Search.IndexOf(data, 16));
            // A long 8 does not match the int 8, so the key must be of the element's own type.
            Assert.Equal(-1, Search.IndexOf(data, 8L));
        }

        [Fact]
        public void StringAndValidationHelpers()
        {
            Assert.True(General.IsAlpha("Gel"));
            Assert.False(General.IsAlphaNumeric("Gel-1"));
            Assert.True(General.IsNaturalNumber("007"));
            // "007" counts as a natural number but "000" does not, so a value of zero is refused.
            Assert.False(General.IsNaturalNumber("000"));
            Assert.True(General.IsInteger("-12"));
            Assert.False(General.IsInteger("1-2"));
            Assert.True(General.IsPositiveNumber(".5"));
            Assert.False(General.IsPositiveNumber("1.2.3"));
            Assert.True(General.IsNumber("-3.5"));
            Assert.False(General.IsNumber("3--5"));
            Assert.True(General.IsValidFileName("capture 01.tif"));
            Assert.False(General.IsValidFileName("a?b.tif"));
            // Only the digits are kept: "a1-b2" becomes "12".
            Assert.Equal("12", General.RemoveChars("a1-b2"));
        }

        [Fact]
        public void AFileNameWithAnInvalidPathCharacterIsRejected()
        {
            // A NUL character in the name is rejected like "?".
            Assert.False(General.IsValidFileName("capture\0.tif"));
        }

        [Fact]
        public void ASignAloneIsNoNumber()
        {
            Assert.False(General.IsNumber("-"));
            Assert.True(General.IsNumber("-7"));
        }

        [Theory]
        [InlineData(1, "A")]
        [InlineData(26, "Z")]
        [InlineData(27, "AA")]
        [InlineData(28, "AB")]
        [InlineData(52, "AZ")]
        public void NumbersBecomeColumnLetters(int number, string letters)
        {
            // Letters count in base 26 with no zero, as in spreadsheet columns: 27 = 26 + 1 gives
            // "AA" and 52 = 26 + 26 gives "AZ".
            Assert.Equal(letters, General.Numeric2Character(number));
        }
    }
}
