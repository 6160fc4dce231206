/*
 * Checks OfflinePrintXml with xUnit. A shared template, whose lines and columns are listed out of
 * number order, is read into OfflinePrintLine objects, filled through ReadFilled's ReplaceText
 * calls, then formatted as fixed-width text. Each test builds its own OfflinePrintXml. The
 * expected strings pin down the sorting, attribute defaults, placeholder filling, padding, cutting
 * and font-size widths the formatter must keep.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xunit;

namespace MelriVik.Omni.OfflinePrintManager.Tests
{
    public class OfflinePrintXmlTests
    {
        /// <summary>
        /// The no attributes are out of order so the tests can check sorting. The linewidth of 30
        /// becomes each line's ColumnWidth and the length of the [HL] rule, while column widths 12,
        /// 5 and 8 leave five places spare.
        /// </summary>
        private const string Template = @"<MPOSPrint linewidth='30'><Ticket><lines>
            <line no='2' type='qrcode' dateformat='yyyyMMdd'>[DT]</line>
            <line no='1' align='center' fontsize='huge' fontstyle='bold' type='translines'>Hello [NAME]</line>
            <line no='4'>[HL]</line>
            <line no='3'><cols>
                <col no='3' width='8' align='right'>[PRICE]</col>
                <col no='1' width='12'>[ITEM]</col>
                <col no='2' width='5' align='center'>[QTY]</col>
            </cols></line>
            </lines></Ticket></MPOSPrint>";

        /// <summary>
        /// Only the name and the three columns are searched, yet the fill test shows [DT] and [HL]
        /// filled as well, so a ReplaceText call also sets the date and the rule.
        /// </summary>
        private static List<OfflinePrintLine> ReadFilled(OfflinePrintXml printXml)
        {
            List<OfflinePrintLine> lines = printXml.FormatPrintTemplateXml(Template, "Ticket");
            printXml.ReplaceText(lines, "[NAME]", "Ann");
            printXml.ReplaceText(lines, "[ITEM]", "Tea");
            printXml.ReplaceText(lines, "[QTY]", "2");
            printXml.ReplaceText(lines, "[PRICE]", "2.50");
            return lines;
        }

        [Fact]
        public void ReadTemplate_MapsLinesInNumberOrder()
        {
            List<OfflinePrintLine> lines = new OfflinePrintXml().FormatPrintTemplateXml(Template, "Ticket");

            // Lines come back sorted by no, so index 0 is no='1', not the first line in the XML.
            Assert.Equal(4, lines.Count);
            Assert.All(lines, line => Assert.Equal(30, line.ColumnWidth));
            Assert.Equal("Hello [NAME]", lines[0].LineText);
            Assert.Equal(PrintAlign.Center, lines[0].Align);
            Assert.Equal(PrintFontSize.Huge, lines[0].FontSize);
            Assert.Equal(PrintFontStyle.Bold, lines[0].FontStyle);
            Assert.Equal(LineType.Translines, lines[0].LineType);
            Assert.Equal(LineType.QRcode, lines[1].LineType);
            Assert.Equal("yyyyMMdd", lines[1].DatetimeFormat);
            // Absent align and fontsize attributes fall back to Left and Normal.
            Assert.Equal(PrintAlign.Left, lines[1].Align);
            Assert.Equal(PrintFontSize.Normal, lines[1].FontSize);

            PrintColumn[] columns = { lines[2].Column1, lines[2].Column2, lines[2].Column3 };
            // Columns are placed by their no, which gives item, quantity, price order.
            Assert.Equal(new[] { "[ITEM]", "[QTY]", "[PRICE]" }, Array.ConvertAll(columns, c => c.Text));
            Assert.Equal(new[] { 12, 5, 8 }, Array.ConvertAll(columns, c => c.Width));
            Assert.Equal(new[] { PrintAlign.Left, PrintAlign.Center, PrintAlign.Right }, Array.ConvertAll(columns, c => c.Align));
            Assert.All(columns, c => Assert.True(c.InUse));
            Assert.Equal("[HL]", lines[3].LineText);
        }

        [Fact]
        public void ReadTemplate_MissingDataNodeGivesNoLinesAndMissingLinesThrows()
        {
            OfflinePrintXml printXml = new OfflinePrintXml();

            // A section missing from the template gives an empty list, but a present section
            // without a lines node throws XmlException, whichever section name is asked for.
            Assert.Empty(printXml.FormatPrintTemplateXml(Template, "Receipt"));
            Assert.Throws<XmlException>(() => printXml.FormatPrintTemplateXml("<MPOSPrint><Receipt /></MPOSPrint>", "Receipt"));
            Assert.Throws<XmlException>(() => printXml.FormatPrintTemplateXml("<MPOSPrint><Ticket /></MPOSPrint>", "Ticket"));
        }

        [Fact]
        public void ReplaceText_FillsTextColumnsDateAndRule()
        {
            List<OfflinePrintLine> lines = ReadFilled(new OfflinePrintXml());

            Assert.Equal("Hello Ann", lines[0].LineText);
            // [DT] becomes eight digits in the line's yyyyMMdd format, though [DT] itself was
            // never searched.
            Assert.Matches(@"^\d{8}$", lines[1].LineText);
            Assert.Equal(new[] { "Tea", "2", "2.50" }, new[] { lines[2].Column1.Text, lines[2].Column2.Text, lines[2].Column3.Text });
            // [HL] becomes a rule of underscores as long as the template's linewidth of 30.
            Assert.Equal(new string('_', 30), lines[3].LineText);
        }

        [Theory]
        [InlineData("")]
        [InlineData("%")]
        public void ReplaceText_DateFallsBackToDefaultFormat(string dateFormat)
        {
            OfflinePrintXml printXml = new OfflinePrintXml();
            List<OfflinePrintLine> lines = printXml.FormatPrintTemplateXml(
                "<MPOSPrint><Ticket><lines><line no='1' dateformat='" + dateFormat + "'>On [DT]</line></lines></Ticket></MPOSPrint>");

            // Searching [NAME], which this line lacks, still fills [DT]; an empty format and a
            // lone '%' both end in the yyyy-MM-dd HH:mm:ss shape matched below.
            printXml.ReplaceText(lines, "[NAME]", "Ann");

            Assert.Matches(@"^On \d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$", lines[0].LineText);
        }

        [Fact]
        public void FormatTextColumns_PadsEachColumnToTheTemplateLineWidth()
        {
            OfflinePrintXml printXml = new OfflinePrintXml();
            OfflinePrintLine line = ReadFilled(printXml)[2];

            // Worked example: "Tea" left in 12 adds 9 spaces, "2" centred in 5 gives "  2  ", and
            // "2.50" right in 8 gets 4 leading spaces. That makes 25 places, padded with 5 spaces
            // to the template's 30.
            Assert.Equal("Tea           2      2.50     ", printXml.FormatTextColumns(line.Column1, line.Column2, line.Column3));
        }

        [Fact]
        public void FormatTextColumns_CutsLongTextAndUsesTheConstructorWidth()
        {
            PrintColumn item = new PrintColumn { Text = "Coffee with milk", Width = 6, Align = PrintAlign.Left };
            PrintColumn unused = new PrintColumn { Text = "ignored" };

            // With constructor width 14, "Coffee with milk" is cut to its 6-place width, and "3"
            // ends its 5-place column, making 11 places plus 3 pad spaces. The third column, with
            // text but no width, adds nothing.
            Assert.Equal("Coffee    3   ", new OfflinePrintXml(14).FormatTextColumns(item, new PrintColumn { Text = "3", Width = 5 }, unused));
        }

        [Fact]
        public void FormatTextLine_AlignsTextToTheFontSizeWidth()
        {
            OfflinePrintXml printXml = new OfflinePrintXml();

            // The huge font gives width 16 even in the 30-wide template. "Hello Ann" is 9 long, so
            // the 7 spare places split as 3 on the left and 4 on the right.
            Assert.Equal("   Hello Ann    ", printXml.FormatTextLine(ReadFilled(printXml)[0]));
        }

        [Theory]
        [InlineData("huge", 16)]
        [InlineData("extralarge", 24)]
        [InlineData("large", 32)]
        [InlineData("normal", 40)]
        [InlineData("small", 60)]
        public void FormatTextLine_EmptyTextGivesBlankLineOfFontSizeWidth(string fontSize, int width)
        {
            OfflinePrintXml printXml = new OfflinePrintXml();
            List<OfflinePrintLine> lines = printXml.FormatPrintTemplateXml(
                "<MPOSPrint><Ticket><lines><line no='1' fontsize='" + fontSize + "' /></lines></Ticket></MPOSPrint>");

            // Width depends on font size alone here; these templates set no linewidth.
            Assert.Equal(new string(' ', width), printXml.FormatTextLine(lines[0]));
        }

        [Fact]
        public void FormatTextLine_CutsLongTextAndAlignsRight()
        {
            OfflinePrintXml printXml = new OfflinePrintXml();
            OfflinePrintLine longLine = new OfflinePrintLine { LineText = new string('x', 50) };
            OfflinePrintLine rightLine = new OfflinePrintLine { LineText = "abc", Align = PrintAlign.Right };

            // A new line with no font size formats at the normal width of 40: 50 x's are cut to
            // 40, and right alignment puts 37 spaces before "abc".
            Assert.Equal(new string('x', 40), printXml.FormatTextLine(longLine));
            Assert.Equal(new string(' ', 37) + "abc", printXml.FormatTextLine(rightLine));
        }
    }
}
