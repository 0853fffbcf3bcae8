/*
 * Pairs one remote entry's SFTP and Windows paths, relative and absolute, with a directory flag.
 */
namespace ZenroRo.Network;
public record RemoteDirectoryTuple(string SftpPathAbsolute, string SftpPathRelative, string WindowsPathRelative, string WindowsPathAbsolute, bool IsDirectory);
