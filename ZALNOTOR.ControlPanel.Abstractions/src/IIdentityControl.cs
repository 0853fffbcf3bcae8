/*
 * Declares cancellable asynchronous administrative operations over identity, security and content
 * data, including producing a system backup as a stream and restoring one from a stream.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ZALNOTOR.ControlPanel.Abstractions {

  public interface IIdentityControl {
    Task ResetCreateAdminAsync(CancellationToken cancellationToken);

    Task ResetAndCreateSecurityDBAsync(CancellationToken cancellationToken);

    Task<Stream> BackupSystemAsync(CancellationToken cancellationToken);
    Task RestoreFromBackupAsync(Stream stream, CancellationToken cancellationToken);
    Task ResetContentManagerAsync(CancellationToken cancellationToken);
    (string?, string?, string[] roles) GetAdminInformation();
  }
}
