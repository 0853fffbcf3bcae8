#region Using Directives

using System.IO;

#endregion

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// Information associated with a media asset. A stream is open to the asset so it must
/// eventually be closed.
/// </summary>
public class GetMediaResponseWithStream : IDisposable
{
	/// <summary>
	/// The media asset.
	/// </summary>
	public MediaDTOV2? Media { get; init; }

	/// <summary>
	/// Stream to the media asset.
	/// </summary>
	public Stream? Stream { get; init; }

	/// <summary>
	/// Mime equivalent of this file.
	/// </summary>
	public string? ContentType { get; init; }

	#region IDisposable Members

	/// <summary>
	/// To detect redundant calls.
	/// </summary>
	private bool disposedValue;

	/// <summary>
	/// Only managed cleanup is done here, so there is nothing to release when disposing is false.
	/// The flag makes repeated calls a no-op.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!disposedValue)
		{
			if (disposing)
			{
				// Close the stream.
				Stream?.Dispose();
			}

			// Set even when disposing is false, so later calls do nothing.
			disposedValue = true;
		}
	}

	public void Dispose()
	{
		// Do not change this code. Put cleanup code in 'Dispose(disposing)' method
		Dispose(disposing: true);
		// Suppressing finalization is harmless when no finalizer is declared, and it keeps the
		// standard dispose pattern intact for subclasses.
		GC.SuppressFinalize(this);
	}

	#endregion
}
