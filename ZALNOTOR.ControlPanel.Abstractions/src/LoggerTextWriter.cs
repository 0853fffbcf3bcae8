/*
 * Adapts a TextWriter to an ILogger: each non-null string passed to WriteLine is logged at Debug
 * level, and null values are dropped.
 */
using System.IO;
using System.Text;
using Microsoft.Extensions.Logging;

namespace ZALNOTOR.ControlPanel.Abstractions {
  public class LoggerTextWriter : TextWriter {
    private readonly ILogger _logger;

    public LoggerTextWriter(ILogger logger) {
      _logger = logger;
    }

    public override Encoding Encoding => Encoding.Default;

    public override void WriteLine(string? value) {
      if (value != null) {
        _logger.LogDebug(value);
      }
    }
  }
}
