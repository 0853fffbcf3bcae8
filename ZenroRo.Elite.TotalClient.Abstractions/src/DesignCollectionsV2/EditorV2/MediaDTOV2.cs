#region Using Directives

using System.IO;
using System.Text;

using ZenroRo.Core.Tools.Collections;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

#endregion

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// Media asset as added to a panel design.
/// </summary>
public record MediaDTOV2
{
	/// <inheritdoc/>
	protected virtual Type EqualityContract => typeof(MediaDTOV2);

	/// <summary>
	/// Media asset client position on the design panel.
	/// </summary>
	public RectDTO MediaClientRect { get; init; }

	/// <summary>
	/// UUID of the media asset.
	/// </summary>
	public string MediaUUID { get; init; }

	/// <summary>
	/// Type of media asset.
	/// </summary>
	public DisplayElementTypes MediaType { get; init; }

	/// <summary>
	/// Name of the media file.
	/// </summary>
	public string MediaPath { get; init; }

	/// <summary>
	/// File extension derived from <see cref="MediaPath"/>.
	/// </summary>
	public string MediaExt
	{
		get
		{
			// Removes surrounding quotes only when the path both starts and ends with one, e.g.
			// "\"a.png\"" becomes "a.png". A null MediaPath would throw here.
			var mediaPathClean = MediaPath.StartsWith('\"') && MediaPath.EndsWith('\"')
				? MediaPath.Trim('\"')
				: MediaPath;
			// Returns the extension with its dot, e.g. ".png", or an empty string when there is
			// none.
			return Path.GetExtension(mediaPathClean);
		}
	}

	/// <summary>
	/// Parameters of the media asset.
	/// </summary>
	public ValueList<string> MediaParameters { get; init; } = new ValueList<string>();

	/// <summary>
	/// Default constructor.
	/// </summary>
	public MediaDTOV2() { }

	#region Copy Constructor w/ Clone

	/// <summary>
	/// Copy constructor.
	/// </summary>
	/// <param name="original">Instance to copy.</param>
	protected MediaDTOV2(MediaDTOV2 original)
	{
		// The copy shares the MediaParameters list with the original.
		MediaClientRect = original.MediaClientRect;
		MediaUUID = original.MediaUUID;
		MediaType = original.MediaType;
		MediaPath = original.MediaPath;
		MediaParameters = original.MediaParameters;
	}

	#endregion

	#region Overrides

	/// <inheritdoc cref="object.ToString()"/>
	public override string ToString()
	{
		var builder = new StringBuilder();
		builder.Append("MediaDTOV2");
		builder.Append(" { ");
		if (PrintMembers(builder))
			builder.Append(' ');
		builder.Append('}');
		return builder.ToString();
	}

	/// <summary>
	/// Prints member details.
	/// </summary>
	/// <param name="builder">Builder to accumulate results.</param>
	protected virtual bool PrintMembers(StringBuilder builder)
	{
		builder.Append("MediaClientRect = ");
		builder.Append(MediaClientRect);
		builder.Append(", MediaUUID = ");
		builder.Append(MediaUUID);
		builder.Append(", MediaType = ");
		builder.Append(MediaType);
		builder.Append(", MediaPath = ");
		builder.Append(MediaPath);
		builder.Append(", MediaExt = ");
		// MediaExt is printed but is computed from MediaPath, so it is left out of equality and
		// hashing.
		builder.Append(MediaExt);
		builder.Append(", MediaParameters = ");
		builder.Append(MediaParameters);
		return true;
	}

	#endregion

	#region Equality

	/// <inheritdoc cref="object.GetHashCode()"/>
	public override int GetHashCode()
	{
		// Five members are hashed; MediaExt is excluded because it depends only on MediaPath.
		return ((((
			EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 +
			EqualityComparer<RectDTO>.Default.GetHashCode(MediaClientRect)) * -1521134295 +
			EqualityComparer<string>.Default.GetHashCode(MediaUUID)) * -1521134295 +
			EqualityComparer<DisplayElementTypes>.Default.GetHashCode(MediaType)) * -1521134295 +
			EqualityComparer<string>.Default.GetHashCode(MediaPath)) * -1521134295 +
			EqualityComparer<ValueList<string>>.Default.GetHashCode(MediaParameters);
	}

	/// <inheritdoc/>
	public virtual bool Equals(MediaDTOV2? other)
	{
		// Two media entries are equal only when they are of the same type and all stored members,
		// including the parameter list, match.
		return ReferenceEquals(this, other) ||
			(other is not null) &&
			(EqualityContract == other.EqualityContract) &&
			EqualityComparer<RectDTO>.Default.Equals(MediaClientRect, other.MediaClientRect) &&
			EqualityComparer<string>.Default.Equals(MediaUUID, other.MediaUUID) &&
			EqualityComparer<DisplayElementTypes>.Default.Equals(MediaType, other.MediaType) &&
			EqualityComparer<string>.Default.Equals(MediaPath, other.MediaPath) &&
			EqualityComparer<ValueList<string>>.Default.Equals(MediaParameters, other.MediaParameters);
	}

	#endregion
}
