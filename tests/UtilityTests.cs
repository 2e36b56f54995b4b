/*
 * Tests the helpers that need no database: JPEG conversion of images, XML reading and formatting,
 * text, number and date conversions, string pieces, and encryption. Images are made on the fly as
 * blank PNG bitmaps of a chosen size and passed in as base64, so no files are needed. Each test
 * calls static helpers directly and checks their results, including the fallbacks on bad input.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Linq;
using CYRINO.CORE.BLL;
using CYRINO.CORE.Utilities;
using Xunit;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// The jobs that need no server: images (J23), XML (J24), utilities (J25), encryption (J26).
    /// </summary>
    public class UtilityTests
    {
        /// <summary>
        /// Makes a blank bitmap of the given size, saves it as PNG and returns the bytes as base64.
        /// The using blocks release the bitmap and the stream.
        /// </summary>
        private static string PngBase64(int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        [Fact]
        public void ImageIsResizedWithinTheLimitsKeepingItsShape()
        {
            // A 200x100 image within 80x80 is scaled by the smaller of 80/200=0.4 and 80/100=0.8,
            // which is 0.4. That gives 80x40 with the shape kept; 90 is the quality.
            byte[] bytes = ImageProcessingBLL.ConvertBase64StringJPEG(PngBase64(200, 100), 80, 80, 90);
            Image image = ImageProcessingBLL.byteArrayToImage(bytes);
            Assert.Equal(new Size(80, 40), image.Size);

            // Without limits the size stays 200x100.
            Assert.Equal(new Size(200, 100), ImageProcessingBLL.byteArrayToImage(ImageProcessingBLL.ConvertBase64StringJPEG(PngBase64(200, 100))).Size);
            byte[] jpeg = ImageProcessingBLL.ConvertBase64StringToByte(PngBase64(10, 10), ImageFormat.Png);
            // The first two bytes must be the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });
        }

        [Fact]
        public void JpegHelpersEncodeJpegWithTheirQuality()
        {
            // The same image at quality 10 and at quality 90 must give different bytes, while both
            // start as JPEG.
            byte[] low = ImageProcessingBLL.ConvertBase64StringJPEG(PngBase64(200, 100), 80, 80, 10), high = ImageProcessingBLL.ConvertBase64StringJPEG(PngBase64(200, 100), 80, 80, 90);
            byte[] full = ImageProcessingBLL.ConvertBase64StringJPEG(PngBase64(20, 10));
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD8, 0xFF, 0xD8 }, new[] { low[0], low[1], high[0], high[1], full[0], full[1] });
            Assert.NotEqual(low, high);
        }

        [Fact]
        public void UnreadableImagesGiveNullOrThrow()
        {
            // Bytes that are not an image give null rather than an exception.
            Assert.Null(ImageProcessingBLL.byteArrayToImage(new byte[] { 1, 2, 3 }));
            Assert.ThrowsAny<Exception>(() => ImageProcessingBLL.ConvertBase64StringJPEG("not base64"));
        }

        [Fact]
        public void XmlElementsAreReadAndUpdatedInTheRootNamespace()
        {
            // b appears under a and again at the root, and c sits in another namespace.
            XDocument doc = XMLHelper.MakeXDocument("<r xmlns='urn:x'><a><b>1</b></a><b>2</b><o xmlns='urn:y'><c>3</c></o></r>");
            // The first b in document order, the one under a, is returned.
            Assert.Equal("1", XMLHelper.GetElementValue(doc, "b"));
            Assert.Equal("1", XMLHelper.GetElementValue(doc, "a", "b"));
            // c is in urn:y, not the root namespace, so it is not found.
            Assert.Empty(XMLHelper.GetElementList(doc, "c"));

            // Updates the b inside a, which the next read confirms because that b comes first.
            XMLHelper.UpdateElement(doc, "a", "b", "9");
            Assert.Equal("9", XMLHelper.GetElementValue(doc, "b"));
            // FormatXml puts child elements on new lines, indented by two spaces.
            Assert.Contains(Environment.NewLine + "  <a>", XMLHelper.FormatXml(doc.ToString(SaveOptions.DisableFormatting)));
            Assert.Equal("x", XMLHelper.MakeXMLDocument("<r><a>x</a></r>").DocumentElement.InnerText);
        }

        [Fact]
        public void BadXmlComesBackUnchangedOrEmpty()
        {
            // Both formatters return malformed text unchanged.
            Assert.Equal("<r>", XMLHelper.FormatXml("<r>"));
            Assert.Equal("<r>", XMLHelper.FormatXmlToHumanRead("<r>"));
            // MakeXDocument gives a document with no root rather than throwing.
            Assert.Null(XMLHelper.MakeXDocument("<r>").Root);
            // Human-readable formatting puts each attribute on its own indented line.
            Assert.Contains(Environment.NewLine + "  b=", XMLHelper.FormatXmlToHumanRead("<r a='1' b='2'/>"));
        }

        [Fact]
        public void ResponseHelpersTakeOutTheRecordDelimiter()
        {
            const string response = "<result><record><id>1</id></record>|<record><id>2</id></record></result>";
            // Both helpers must drop the delimiter between records and indent by two spaces per
            // level.
            string expected = string.Join(Environment.NewLine, "<result>", "  <record>", "    <id>1</id>", "  </record>", "  <record>", "    <id>2</id>", "  </record>", "</result>");
            Assert.Equal(expected, XMLHelper.GetRespondedResultToXML(response, "|"));
            Assert.Equal(expected, XMLHelper.GetRespondedResultToTEXT(response, "|"));
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("YES", true)]
        [InlineData("n", false)]
        [InlineData("True", true)]
        [InlineData("maybe", false)]
        public void TextBecomesBoolean(string text, bool expected)
        {
            // 1, YES and True count as true. n and unrecognised text such as maybe give false.
            Assert.Equal(expected, text.ToBoolean());
        }

        [Fact]
        public void ConversionsFallBackToDefaults()
        {
            // Fractional text fails to convert and falls back to 0, as null does.
            Assert.Equal(0, "1.5".ToInt32());
            Assert.Equal(0, LTConversions.ToInt32((object)null));
            // Unparseable dates give DateTime.MinValue, and bad decimals give 0.
            Assert.Equal(DateTime.MinValue, "not a date".ToDateTime());
            Assert.Equal(0m, "abc".ToDecimal());
            Assert.Equal("", LTConversions.ToString((object)null));
            // Surrounding spaces are ignored when reading Y.
            Assert.True(LTConversions.YesNoToBoolean(" Y "));
            Assert.Equal("N", LTConversions.ToStringYN(false));
            Assert.Equal(Guid.Empty, LTConversions.ToString("nope"));
            Assert.Equal(0m, Sql.ToDecimal(DBNull.Value));
            Assert.Equal(Guid.Empty, Sql.ToGuid(""));
        }

        [Fact]
        public void StringPiecesHandleShortInput()
        {
            // Left returns the whole text when asked for more characters than it has.
            Assert.Equal("ab", StringFunction.Left("ab", 5));
            Assert.Equal("", StringFunction.Right("ab", 5));
            // Mid counts from zero here: start 2 of "abc" is "c", and a length past the end stops
            // at the end.
            Assert.Equal("c", StringFunction.Mid("abc", 2, 5));
            // Items are split on commas, trimmed and quoted once, so the already quoted b is not
            // quoted twice.
            Assert.Equal("'a','b'", StringFunction.AddQuotes("a, 'b'"));
            // This Split breaks on semicolons only, leaving b,c whole.
            Assert.Equal(new[] { "a", "b,c" }, StringFunction.Split("a;b,c").ToArray());
            // A limit of 2 stops after the first delimiter and keeps the rest joined.
            Assert.Equal(new[] { "a", "b--c" }, StringFunction.Split("a--b--c", "--", 2, CompareMethod.Binary));
            // With limit 0 the empty item after the trailing delimiter is dropped.
            Assert.Equal(new[] { "a" }, StringFunction.Split("a--", "--", 0, CompareMethod.Text));
            Assert.Equal("", StringFunction.GetStringFromJSON(null, false));
            Assert.True(StringFunction.IsValidDatabaseName("_db-1"));
            // A name may start with an underscore but not with a digit.
            Assert.False(StringFunction.IsValidDatabaseName("1db"));
            // The quote and the exclamation mark are removed and the outer spaces trimmed, while
            // the inner space stays.
            Assert.Equal("ab c", StringFunction.RemoveSpecialCharactersAndTrim(" a\"b! c "));
        }

        [Fact]
        public void DateAndNumberHelpers()
        {
            // 2024 is a leap year, so February ends on the 29th.
            Assert.Equal(new DateTime(2024, 2, 29), LTDateTime.LastDayOfMonth(new DateTime(2024, 2, 10)));
            // Without an argument the result is the last second of the current month, 23:59:59 on
            // its last day.
            Assert.Equal(LTDateTime.LastDayOfMonth(DateTime.Now).AddDays(1).AddSeconds(-1), LTDateTime.LastDayOfMonth());
            Assert.Equal(new DateTime(2023, 12, 31), LTDateTime.LastDayOfYear(2023));
            // The week spans six days from its first day to its last.
            Assert.Equal(6, (LTDateTime.LastDayOfWeek() - LTDateTime.FirstDayOfWeek()).Days);
            Assert.Equal("< 1 min", LTDateTime.GetTimeElapsedInMinutes(DateTime.Now));
            // 179 seconds is 2.98 minutes and is shown as 2 min, so the minutes are truncated.
            Assert.Equal("2 min", LTDateTime.GetTimeElapsedInMinutes(DateTime.Now.AddSeconds(-179)));
            // 2.345 rounds to 2.35, so the midpoint goes up rather than to the even 2.34.
            Assert.Equal(2.35m, LTHelper.Round(2.345m, 2));
            // The string overload refuses a leading minus while the object overload accepts it. A
            // date is not numeric.
            Assert.False(LTHelper.IsNumeric("-1"));
            Assert.True(LTHelper.IsNumeric((object)"-1"));
            Assert.False(LTHelper.IsNumeric((object)DateTime.Now));
            Assert.True(LTHelper.IsEmpty(""));
            // The environment details are HTML and label the given user in bold.
            Assert.Contains("<b>LinkUser:</b> me ", MachineHelper.GetEnvironmentDetails("me"));
        }

        [Fact]
        public void EncryptionRoundTripsAndIsDeterministic()
        {
            string secret = CryptorEngineBLL.Encrypt("p@ss wörd");
            // The same text encrypts to the same output every time.
            Assert.Equal(secret, CryptorEngineBLL.Encrypt("p@ss wörd"));
            Assert.NotEqual("p@ss wörd", secret);
            Assert.Equal("p@ss wörd", CryptorEngineBLL.Decrypt(secret));
            // Passing a key explicitly round-trips as well.
            Assert.Equal("x", CryptorEngineBLL.Decrypt(CryptorEngineBLL.Encrypt("x", "other key"), "other key"));
            // Decrypting with a different key throws rather than returning wrong text.
            Assert.ThrowsAny<Exception>(() => CryptorEngineBLL.Decrypt(secret, "other key"));
        }
    }
}
