/*
 * Plain data model for one printable line, which holds either a single text with alignment, font
 * and date format or up to three fixed-width columns, each marked InUse when filled from a
 * template, plus the enums that template attribute strings are mapped to.
 */
namespace MelriVik.Omni.OfflinePrintManager
{
    public class OfflinePrintLine
    {
        public OfflinePrintLine()
        {
            Column1 = new PrintColumn();
            Column2 = new PrintColumn();
            Column3 = new PrintColumn();
            LineText = string.Empty;
            DatetimeFormat = string.Empty;
            FontStyle = PrintFontStyle.Normal;
            FontSize = PrintFontSize.Normal;
            LineType = LineType.Unknown;
            Align = PrintAlign.Left;
            // A default of 40 matches the parameterless OfflinePrintXml width;
            // FormatPrintTemplateXml overwrites it with that parser's current total width.
            ColumnWidth = 40;
        }

        public int ColumnWidth { get; set; }

        public string LineText { get; set; }

        public PrintFontStyle FontStyle { get; set; }

        public PrintFontSize FontSize { get; set; }

        public LineType LineType { get; set; }

        public PrintAlign Align { get; set; }

        public string DatetimeFormat { get; set; }

        public PrintColumn Column1 { get; set; }

        public PrintColumn Column2 { get; set; }

        public PrintColumn Column3 { get; set; }
    }

    /// <summary>
    /// A column with Width 0 or less has its text cleared by FormatTextColumns, so it prints only
    /// when given a positive width.
    /// </summary>
    public class PrintColumn
    {
        public string Text { get; set; }
        public PrintAlign Align { get; set; }

        public int Width { get; set; }

        public bool InUse { get; set; }

        public PrintColumn()
        {
            InUse = false;
            Width = 0;
            Text = string.Empty;
            Align = PrintAlign.Right;
        }
    }

    public enum PrintFontStyle
    {
        Normal = 1,
        Bold = 2
    }
    
    /// <summary>
    /// Each value equals the characters per line that FormatTextLine uses for that size; for
    /// example, Large gives 32.
    /// </summary>
    public enum PrintFontSize
    {
        Huge = 16,
        ExtraLarge = 24,
        Large = 32,
        Normal = 40,
        Small = 60
    }

    public enum PrintAlign
    {
        Left = 1,
        Center = 2,
        Right = 3
    }

    public enum LineType
    {
        Unknown = 0,
        Translines = 1,
        QRcode = 2
    }
}
