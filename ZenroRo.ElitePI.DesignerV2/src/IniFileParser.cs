using System.Text;

namespace ZenroRo.ElitePI.DesignerV2;

/// <summary>
/// Reads a design file (INI text in code page 1252) into its sections. Blank lines and lines
/// starting with ';' are skipped, as are lines before the first section.
/// </summary>
public class IniFileParser(Stream stream)
{
    public async Task<List<IniSection>> ReadSectionsAsync()
    {
        var sections = new List<IniSection>();
        IniSection? current = null;
        using var reader = new StreamReader(stream, CodePagesEncodingProvider.Instance.GetEncoding(1252)!, detectEncodingFromByteOrderMarks: true, leaveOpen: true);

        while (await reader.ReadLineAsync() is { } line)
        {
            var trimmed = line.Trim();
            if (trimmed.Length == 0 || trimmed.StartsWith(';'))
            {
                continue;
            }
            if (trimmed.StartsWith('[') && trimmed.EndsWith(']'))
            {
                current = new IniSection { SectionName = trimmed[1..^1].Trim() };
                sections.Add(current);
                continue;
            }
            var separator = line.IndexOf('=');
            if (current is null || separator <= 0)
            {
                continue;
            }
            current.Items.Add(new IniItem(line[..separator].Trim(), line[(separator + 1)..]));
        }
        return sections;
    }
}
