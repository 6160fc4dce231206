/*
 * Reads an XML template file into print lines for the named section and applies each SEARCH=VALUE
 * replacement. It then prints each line as padded columns when its first column is in use, and as
 * one aligned line otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelriVik.Omni.OfflinePrintManager;

// Prints a template: Example <template.xml> <Ticket|Receipt> [SEARCH=VALUE ...]
if (args.Length < 2 || args.Skip(2).Any(pair => pair.IndexOf('=') < 1))
{
    // Exit code 2 covers fewer than two arguments, or a pair that lacks '=' or starts with it,
    // which would give an empty search text.
    Console.Error.WriteLine("Usage: Example <template.xml> <Ticket|Receipt> [SEARCH=VALUE ...]");
    return 2;
}

OfflinePrintXml printXml = new OfflinePrintXml();
List<OfflinePrintLine> lines;
try
{
    lines = printXml.FormatPrintTemplateXml(File.ReadAllText(args[0]), args[1]);
}
catch (Exception ex)
{
    Console.Error.WriteLine(ex.Message);
    return 1;
}

foreach (string pair in args.Skip(2))
{
    // Splitting at the first '=' lets a value itself contain '='.
    int split = pair.IndexOf('=');
    printXml.ReplaceText(lines, pair.Substring(0, split), pair.Substring(split + 1));
}

foreach (OfflinePrintLine line in lines)
{
    Console.WriteLine(line.Column1.InUse
        ? printXml.FormatTextColumns(line.Column1, line.Column2, line.Column3)
        : printXml.FormatTextLine(line));
}

return 0;
