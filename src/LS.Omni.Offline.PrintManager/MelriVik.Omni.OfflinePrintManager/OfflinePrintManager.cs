/*
 * Turns an MPOSPrint XML template into OfflinePrintLine objects and renders them as fixed-width
 * text. FormatPrintTemplateXml validates the chosen section (Receipt or Ticket) and sorts its line
 * elements by their no attribute. It then maps each one to a line holding either plain text or up
 * to three columns. ReplaceText fills placeholders and the [DT] and [HL] markers in place, while
 * FormatTextColumns and FormatTextLine pad and truncate to width. The colWidth field is shared, so
 * a linewidth read during parsing also sets the total width that FormatTextColumns pads to on
 * later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace MelriVik.Omni.OfflinePrintManager
{
    public class OfflinePrintXml
    {
        /// <summary>
        /// Total characters per rendered column line; it starts at the constructor value and is
        /// replaced by a template's linewidth attribute.
        /// </summary>
        private int colWidth;

        public OfflinePrintXml(int columnWidth)
        {
            colWidth = columnWidth;
        }

        public OfflinePrintXml()
        {
            colWidth = 40;
        }

        /// <summary>
        /// Edits the given lines in place and returns the same list. Lines whose LineText contains
        /// [HL] or [DT] skip the search replacement, including their column texts, while all others
        /// get searchText replaced in LineText and in all three column texts. An empty searchText
        /// makes String.Replace throw ArgumentException.
        /// </summary>
        public List<OfflinePrintLine> ReplaceText(List<OfflinePrintLine> printLines, string searchText, string textReplacement)
        {
            foreach (OfflinePrintLine pl in printLines)
            {
                //if not a line
                if (!pl.LineText.Contains("[HL]") && !pl.LineText.Contains("[DT]"))
                {
                    pl.LineText = pl.LineText.Replace(searchText, textReplacement);
                    pl.Column1.Text = pl.Column1.Text.Replace(searchText, textReplacement);
                    pl.Column2.Text = pl.Column2.Text.Replace(searchText, textReplacement);
                    pl.Column3.Text = pl.Column3.Text.Replace(searchText, textReplacement);
                }

                // A custom DatetimeFormat is tried first, and an invalid format string makes
                // ToString throw FormatException, which falls back to the fixed yyyy-MM-dd
                // HH:mm:ss pattern; a blank format takes that same pattern in the else branch.
                if (pl.LineText.Contains("[DT]") && !String.IsNullOrWhiteSpace(pl.DatetimeFormat))
                {
                    try
                    {
                        pl.LineText = pl.LineText.Replace("[DT]", DateTime.Now.ToString(pl.DatetimeFormat));
                    }
                    catch (Exception)
                    {
                        pl.LineText = pl.LineText.Replace("[DT]", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                }
                else if(pl.LineText.Contains("[DT]"))
                {
                    pl.LineText = pl.LineText.Replace("[DT]", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                }

                // The horizontal-line marker replaces the whole text, not just the marker, with
                // underscores; with ColumnWidth 40 that is 40 underscores.
                if (pl.LineText.Contains("[HL]"))
                {
                    pl.LineText = string.Empty.PadLeft(pl.ColumnWidth, '_');
                }
            }

            return printLines;
        }

        /// <summary>
        /// Map the lines in the xml to offline print lines
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="xmlDataNode"></param>
        /// <returns></returns>
        public List<OfflinePrintLine> FormatPrintTemplateXml(string xml, string xmlDataNode = "Ticket")
        {
            List<OfflinePrintLine> printLines = new List<OfflinePrintLine>();

            try
            {
                //load the template xml text into an XDocument
                XDocument doc = XDocument.Parse(xml,LoadOptions.None);

                // A missing data section yields an empty list rather than an exception, and the
                // validation below only runs once the section exists.
                if (doc.Element("MPOSPrint").Element(xmlDataNode) == null)
                {
                    return printLines;
                }

                // Only the exact value Receipt uses the receipt checks; every other value is
                // validated and reordered as the Ticket section, while lines are still read from
                // xmlDataNode below.
                if (xmlDataNode == "Receipt")
                {
                    ValidateXmlDocReceipt(doc);
                    this.ReOrderXmlLines(doc,"Receipt");
                }
                else
                {
                    ValidateXmlDocTicket(doc);
                    this.ReOrderXmlLines(doc, "Ticket");
                }

                // The linewidth check only requires one digit somewhere in the string, and when it
                // passes, colWidth changes for this instance and stays changed for later
                // FormatTextColumns calls and for later parses without a linewidth.
                var lineWidth = GetAttributeValue(doc.Element("MPOSPrint"), "linewidth", "");
                if (!String.IsNullOrEmpty(lineWidth) && Regex.IsMatch(lineWidth, @"\d"))
                    this.colWidth = Convert.ToInt32(lineWidth);

                // Descendants follows the order that ReOrderXmlLines just set, so print lines come
                // out sorted by their no attribute.
                IEnumerable<XElement> templateLines = doc.Element("MPOSPrint").Element(xmlDataNode).Element("lines").Descendants("line");
       
                foreach (XElement element in templateLines)
                {
                    OfflinePrintLine opl = new OfflinePrintLine();
                    string align = GetAttributeValue(element, "align", "left");
                    string fontstyle = GetAttributeValue(element, "fontstyle", "normal");
                    string fontsize = GetAttributeValue(element, "fontsize", "normal");
                    string dateformat = GetAttributeValue(element, "dateformat", "");
                    string lineType = GetAttributeValue(element, "type", "");
                    string lineText = element.Value;

                    // Each line takes the current total width, which ReplaceText later uses to
                    // size an [HL] rule.
                    opl.ColumnWidth = colWidth;
                    opl.FontSize = MapFontSize(fontsize);
                    opl.FontStyle = MapFontStyle(fontstyle);
                    opl.Align = MapAlign(align);
                    opl.LineType = MapLineType(lineType);
                    opl.DatetimeFormat = dateformat;
                    
                    //look for cols element and get values from cols if exists
                    if (element.Element("cols") != null && element.Element("cols").Element("col") != null)
                    {
                        // When a cols element with at least one col exists, LineText stays the
                        // empty default and only the columns are filled; otherwise the element's
                        // whole text becomes LineText.
                        string width = string.Empty;
                        // This local shadows the colWidth field and carries over between columns:
                        // a width attribute without any digit keeps the previous column's width,
                        // so col 1 width 20 and col 2 width abc both give 20, while a missing
                        // width defaults to 0.
                        int colWidth = 0;

                        // SingleOrDefault throws InvalidOperationException when two col elements
                        // share a number, and a col without a no attribute throws
                        // NullReferenceException on .Value.
                        XElement columnFirstElement = element.Element("cols").Elements("col").SingleOrDefault(x => x.Attribute("no").Value == "1");
                        XElement columnSecondElement = element.Element("cols").Elements("col").SingleOrDefault(x => x.Attribute("no").Value == "2");
                        XElement columnThirdElement = element.Element("cols").Elements("col").SingleOrDefault(x => x.Attribute("no").Value == "3");

                        if (columnFirstElement != null)
                        {
                            width = GetAttributeValue(columnFirstElement, "width", "0");
                            if (!String.IsNullOrEmpty(width) && Regex.IsMatch(width, @"\d")) 
                                colWidth = Convert.ToInt32(width);

                            opl.Column1.Align = MapAlign(GetAttributeValue(columnFirstElement, "align", "left"));
                            opl.Column1.Width = colWidth;
                            // InUse marks a column read from the template; columns absent from the
                            // XML keep the constructor defaults of Width 0 and right alignment.
                            opl.Column1.InUse = true;
                            opl.Column1.Text = columnFirstElement.Value;
                        }

                        if (columnSecondElement != null)
                        {
                            width = GetAttributeValue(columnSecondElement, "width", "0");
                            if (!String.IsNullOrEmpty(width) && Regex.IsMatch(width, @"\d")) 
                                colWidth = Convert.ToInt32(width);

                            opl.Column2.Align = MapAlign(GetAttributeValue(columnSecondElement, "align", "left"));
                            opl.Column2.Width = colWidth;
                            opl.Column2.InUse = true;
                            opl.Column2.Text = columnSecondElement.Value;
                        }

                        if (columnThirdElement != null)
                        {
                            width = GetAttributeValue(columnThirdElement, "width", "0");
                            if (!String.IsNullOrEmpty(width) && Regex.IsMatch(width, @"\d")) 
                                colWidth = Convert.ToInt32(width);

                            opl.Column3.Align = MapAlign(GetAttributeValue(columnThirdElement, "align", "left"));
                            opl.Column3.Width = colWidth;
                            opl.Column3.InUse = true;
                            opl.Column3.Text = columnThirdElement.Value;
                        }
                    }
                    else
                        opl.LineText = lineText;

                    printLines.Add(opl);
                }
             }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so XmlException from parsing or
                // validation and any conversion errors reach the caller unchanged.
                throw;
            }

            return printLines;
        }

         /// <summary>
        /// We use this for formatting posted invoices
        /// </summary>
        /// <param name="column1"></param>
        /// <param name="column2"></param>
        /// <param name="column3"></param>
        /// <returns></returns>
        public string FormatTextColumns(PrintColumn column1, PrintColumn column2, PrintColumn column3)
        {
            // Mutates all three passed columns: each text is cut to Width and padded by its
            // alignment, then the texts are joined and padded to colWidth. With colWidth 40, col1
            // Item at width 20 left gives Item plus 16 spaces, and col2 5.00 at width 10 right
            // gives 6 spaces plus 5.00. An empty col3 adds nothing, so the 30 characters are
            // padded to 40.
            string line = string.Empty;

            // A column with no positive width contributes no text, which also keeps the Substring
            // and padding counts below from going negative.
            if (column1.Width <= 0)
                column1.Text = string.Empty;
            if (column2.Width <= 0)
                column2.Text = string.Empty;
            if (column3.Width <= 0)
                column3.Text = string.Empty;

            // Truncation keeps the leftmost Width characters, so a long item name loses its end.
            if (column1.Text.Length > column1.Width)
                column1.Text = column1.Text.Substring(0, column1.Width);
            if (column2.Text.Length > column2.Width)
                column2.Text = column2.Text.Substring(0, column2.Width);
            if (column3.Text.Length > column3.Width)
                column3.Text = column3.Text.Substring(0, column3.Width);

            // Centering splits the free space with integer division, so an odd gap leaves the
            // column one character short: width 10 with abc gives 3 spaces, abc and 3 spaces, 9
            // characters in all, and later columns start one position earlier.
            if (column1.Text.Length > 0)
            {
                if (column1.Align == PrintAlign.Right)
                    column1.Text = string.Empty.PadRight(column1.Width - column1.Text.Length, ' ') + column1.Text;
                else if (column1.Align == PrintAlign.Center)
                    column1.Text = string.Empty.PadRight((column1.Width - column1.Text.Length) / 2, ' ') + column1.Text + string.Empty.PadRight((column1.Width - column1.Text.Length) / 2, ' ');
                else
                    column1.Text = column1.Text + string.Empty.PadRight(column1.Width - column1.Text.Length, ' ');
            }
            if (column2.Text.Length > 0)
            {
                if (column2.Align == PrintAlign.Right)
                    column2.Text = string.Empty.PadRight(column2.Width - column2.Text.Length, ' ') + column2.Text;
                else if (column2.Align == PrintAlign.Center)
                    column2.Text = string.Empty.PadRight((column2.Width - column2.Text.Length) / 2, ' ') + column2.Text + string.Empty.PadRight((column2.Width - column2.Text.Length) / 2, ' ');
                else
                    column2.Text = column2.Text + string.Empty.PadRight(column2.Width - column2.Text.Length, ' ');
            }
            if (column3.Text.Length > 0)
            {
                if (column3.Align == PrintAlign.Right)
                    column3.Text = string.Empty.PadRight(column3.Width - column3.Text.Length, ' ') + column3.Text;
                else if (column3.Align == PrintAlign.Center)
                    column3.Text = string.Empty.PadRight((column3.Width - column3.Text.Length) / 2, ' ') + column3.Text + string.Empty.PadRight((column3.Width - column3.Text.Length) / 2, ' ');
                else
                    column3.Text = column3.Text + string.Empty.PadRight(column3.Width - column3.Text.Length, ' ');
            }
            
            //final check and safety precaution to ensure the final string is within the byte[] size limit we expect
            if (column1.Text.Length > column1.Width)
                column1.Text = column1.Text.Substring(0, column1.Width - 1);

            if (column2.Text.Length > column2.Width)
                column2.Text = column2.Text.Substring(0, column2.Width - 1);

            if (column3.Text.Length > column3.Width)
                column3.Text = column3.Text.Substring(0, column3.Width - 1);

            // Empty columns add nothing, so their width is not reserved and a filled column after
            // an empty one starts where the previous filled column ended.
            line = column1.Text + column2.Text + column3.Text;

            if (line.Length > colWidth)
                line = line.Substring(0, colWidth - 1); 
            else
                line = line.PadRight(colWidth, ' ');

            return line;
        }

        /// <summary>
        /// I use this for formatting  posted invoices
        /// </summary>
        /// <param name="pl"></param>
        /// <returns></returns>
        public string FormatTextLine(OfflinePrintLine pl)
        {
            // Renders a single-text line whose width comes only from FontSize, not from
            // pl.ColumnWidth or colWidth: Huge gives 16, ExtraLarge 24, Large 32, Normal 40, Small
            // 60, and any other value 40. For example, Large and center with Hello gives (32-5)/2
            // = 13 spaces on each side, 31 characters, then is padded to 32.
            string lineText = pl.LineText;
            PrintAlign align = pl.Align;
            var columnWidth = 40;
            
            if (pl.FontSize == PrintFontSize.Huge)
                columnWidth = 16;
            else if (pl.FontSize == PrintFontSize.ExtraLarge)
                columnWidth = 24;
            else if (pl.FontSize == PrintFontSize.Large)
                columnWidth = 32;
            else if (pl.FontSize == PrintFontSize.Normal)
                columnWidth = 40;
            else if (pl.FontSize == PrintFontSize.Small)
                columnWidth = 60;

            string newTextLine = string.Empty;

            // Text longer than the width is cut to its first columnWidth characters before
            // alignment.
            if (columnWidth <= 0)
                lineText = string.Empty;
            else if (lineText.Length > columnWidth)
                lineText = lineText.Substring(0, columnWidth);

            // Empty text returns a full-width blank line, so every output line keeps the same
            // width.
            if (lineText.Length > 0)
            {
                if (align == PrintAlign.Right)
                    newTextLine = string.Empty.PadRight(columnWidth - lineText.Length, ' ') + lineText;
                else if (align == PrintAlign.Center)
                    newTextLine = string.Empty.PadRight((columnWidth - lineText.Length) / 2, ' ') + lineText + string.Empty.PadRight((columnWidth - lineText.Length) / 2, ' ');
                else
                    newTextLine = lineText + string.Empty.PadRight(columnWidth - lineText.Length, ' ');
            }
            else
                return string.Empty.PadRight(columnWidth, ' ');
            
            // The final PadRight fills the one character that an odd centered gap leaves out.
            if (newTextLine.Length > columnWidth)
                newTextLine = newTextLine.Substring(0, columnWidth - 1);
            else
                newTextLine = newTextLine.PadRight(columnWidth, ' ');

            return newTextLine;
        }

        /// <summary>
        /// Sorts the direct line children by their integer no attribute and re-adds them to lines
        /// in that order; OrderBy is stable, so equal numbers keep document order. The (int) cast
        /// throws ArgumentNullException for a line without no and FormatException for a non-integer
        /// one. RemoveAll also drops any attributes on the lines element.
        /// </summary>
        private void ReOrderXmlLines(XDocument doc, string xmlDataNode = "Ticket")
        {
            XElement[] sortedEles = doc.Element("MPOSPrint").Element(xmlDataNode).Element("lines").Elements("line").OrderBy(line => (int)line.Attribute("no")).ToArray();
            doc.Element("MPOSPrint").Element(xmlDataNode).Element("lines").RemoveAll();
            foreach (XElement el in sortedEles)
                doc.Element("MPOSPrint").Element(xmlDataNode).Element("lines").Add(el);
        }

        /// <summary>
        /// Returns the attribute's raw value, untrimmed and even when empty; the default applies
        /// only when the attribute is absent.
        /// </summary>
        private string GetAttributeValue(XElement elIn, string name, string defaultValue = "")
        {
            if (elIn.Attribute(name) != null)
            {
                return elIn.Attribute(name).Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Unlike GetValueOrDefault, a missing child element throws XmlException that includes the
        /// element's XML. A whitespace-only value is replaced by defaultValue only when that
        /// default is non-blank, and the result is trimmed.
        /// </summary>
        private string GetValue(XElement elIn, string name, string defaultValue = "")
        {
            if (elIn.Element(name) == null)
                throw new XmlException(name + " node not found in xml " + elIn.ToString());

            string retValue = elIn.Element(name).Value;

            if (!string.IsNullOrWhiteSpace(defaultValue) && string.IsNullOrWhiteSpace(retValue))
                retValue = defaultValue;

            return retValue.Trim();
        }

        /// <summary>
        /// Behaves like GetValue, except that a missing child returns defaultValue as given,
        /// without trimming.
        /// </summary>
        private string GetValueOrDefault(XElement elIn, string name, string defaultValue = "")
        {
            if (elIn.Element(name) != null)
            {
                string retValue = elIn.Element(name).Value;

                if (!string.IsNullOrWhiteSpace(defaultValue) && string.IsNullOrWhiteSpace(retValue))
                    retValue = defaultValue;

                return retValue.Trim();
            }
            return defaultValue; 
        }

        /// <summary>
        /// Matching ignores surrounding spaces and letter case, and any unrecognised name, such as
        /// medium, falls back to Normal.
        /// </summary>
        private PrintFontSize MapFontSize(string fontSize)
        {
            fontSize = fontSize.Trim();

            PrintFontSize fs = PrintFontSize.Normal;
            if (fontSize.ToLower() == "normal")
                fs = PrintFontSize.Normal;
            else if (fontSize.ToLower() == "small")
                fs = PrintFontSize.Small;
            else if (fontSize.ToLower() == "large")
                fs = PrintFontSize.Large;
            else if (fontSize.ToLower() == "extralarge")
                fs = PrintFontSize.ExtraLarge;
            else if (fontSize.ToLower() == "huge")
                fs = PrintFontSize.Huge;

            return fs;
        }

        /// <summary>
        /// Only bold is recognised besides normal, and any other value yields Normal.
        /// </summary>
        private PrintFontStyle MapFontStyle(string fontStyle)
        {
            fontStyle = fontStyle.Trim();

            PrintFontStyle fs = PrintFontStyle.Normal;
            if (fontStyle.ToLower() == "normal")
                fs = PrintFontStyle.Normal;
            else if (fontStyle.ToLower() == "bold")
                fs = PrintFontStyle.Bold;

            return fs;
        }

        /// <summary>
        /// Only center and right are recognised; everything else, including left and an empty
        /// string, yields Left.
        /// </summary>
        private PrintAlign MapAlign(string align)
        {
            align = align.Trim();

            PrintAlign printAlign = PrintAlign.Left;
            if (align.ToLower() == "center")
                printAlign = PrintAlign.Center;
            else if (align.ToLower() == "right")
                printAlign = PrintAlign.Right;

            return printAlign;
        }

        /// <summary>
        /// Unrecognised or empty type values yield Unknown.
        /// </summary>
        private LineType MapLineType(string attType)
        {
            attType = attType.Trim();

            LineType resLineType = LineType.Unknown;
            if (attType.ToLower() == "qrcode")
                resLineType = LineType.QRcode;
            else if (attType.ToLower() == "translines")
                resLineType = LineType.Translines;

            return resLineType;
        }

        /// <summary>
        /// Checks the root, the Receipt section and its lines element in that order and throws
        /// XmlException naming the first one missing, so ReOrderXmlLines can then follow the path
        /// without null checks.
        /// </summary>
        private void ValidateXmlDocReceipt(XDocument doc)
        {
            XElement printElement = doc.Element("MPOSPrint");

            if (printElement == null)
                throw new XmlException("MPOSPrint node not found in xml ");

            if (printElement.Element("Receipt") == null)
                throw new XmlException("MPOSPrint Receipt node not found in xml ");

            if (printElement.Element("Receipt").Element("lines") == null)
                throw new XmlException("MPOSPrint Receipt lines node not found in xml ");
        }

        /// <summary>
        /// Runs the same checks as ValidateXmlDocReceipt, for the Ticket section.
        /// </summary>
        private void ValidateXmlDocTicket(XDocument doc)
        {
            XElement printElement = doc.Element("MPOSPrint");

            if (printElement == null)
                throw new XmlException("MPOSPrint node not found in xml ");

            if (printElement.Element("Ticket") == null)
                throw new XmlException("MPOSPrint Ticket node not found in xml ");

            if (printElement.Element("Ticket").Element("lines") == null)
                throw new XmlException("MPOSPrint Ticket lines node not found in xml ");
        }

    }   
}
