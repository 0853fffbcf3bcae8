/*
 * Collects each non-null string passed to WriteLine into an in-memory list in write order;
 * GetWriteLines returns a new array copy of the lines collected so far.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZALNOTOR.ControlPanel.Abstractions {
  public class LoggerTextWriterBuffer : TextWriter {
    private readonly List<string> _logger = new();

    public override Encoding Encoding => Encoding.Default;

    public override void WriteLine(string? value) {
      if (value != null) {
        _logger.Add(value);
      }
    }

    public string[] GetWriteLines() => _logger.ToArray();
  }
}
