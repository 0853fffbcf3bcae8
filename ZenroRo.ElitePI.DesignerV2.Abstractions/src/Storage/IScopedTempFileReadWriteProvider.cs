/*
 * Gives access to a read-write file provider and can itself be disposed.
 */
using System;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;

public interface IScopedTempFileReadWriteProvider: IDisposable
{
    IFileReadWriteProvider ReadWriteProvider { get; }
}
