using System.Reflection;

using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;

namespace ZenroRo.Elite.TotalClient.DeviceV2;

/// <summary>
/// Decides whether a device needs to update its EEP too
/// </summary>
internal class DeviceVersionServiceV2 : IDeviceVersionServiceV2 {
	static readonly Version target_version = new Version(1, 8, 0, 24);

	// Software subversions that always need the update.
	static readonly HashSet<int> BadAdmin_1_8_MinorRevisions = new HashSet<int>() { 11, 12, 13, 14, 15, 16, 17, 18 };

	public Task<Stream> GetTargetVersionStreamAsync(CancellationToken cancellationToken)
		=> GetResourceStreamAsync("ELXXV18024FullInstallV3-21W10.eep");

	public Version GetTargetVersion() => target_version;

	/// <summary>
	/// Resolves a manifest resource by name suffix; both zero and several matches are reported
	/// together with the list of available resource names.
	/// </summary>
	private static Task<Stream> GetResourceStreamAsync(string resourceNameSuffix) {
		var asm = Assembly.GetExecutingAssembly();
		string resourceName;
		try {
			// Single throws InvalidOperationException when no name or more than one name ends with
			// the suffix.
			resourceName = asm.GetManifestResourceNames().Where(x => x.EndsWith(resourceNameSuffix)).Single();
		} catch (InvalidOperationException e) {
			throw new ApplicationException($"resourceNameSuffix {resourceNameSuffix} not found in {string.Join(", ", asm.GetManifestResourceNames())}", e);
		}
		var content = asm.GetManifestResourceStream(resourceName);
		ArgumentNullException.ThrowIfNull(content, "stream");
		return Task.FromResult(content);
	}

	public Task<string?> ValidateEEPStreamAsync(Stream content, CancellationToken cancellationToken)
		=> EEPValidator.ValidateAsync(content, cancellationToken);

	/// <summary>
	/// The first flag is false only when the reported version is not below the target; the second
	/// flag is true only for unparseable versions and the listed 1.8 revisions.
	/// </summary>
	public (bool IsUpdateAvailable, bool IsUnsupportedVersion) GetUpdateStatus(string productversion) {
		if (!Version.TryParse(productversion, out var reportedVersion)) {
			return (true, true);
		}

		// MinorRevision is the low 16 bits of Revision, so for ordinary revision numbers it equals
		// the fourth field.
		if (reportedVersion.Major == 1 && reportedVersion.Minor == 8 && BadAdmin_1_8_MinorRevisions.Contains(reportedVersion.MinorRevision)) {
			return (true, true);
		}

		// Compare to same build - should be enough like this, but if there's some indication that there may have been bad previous builds which need updating again in the future, we need to add some kind of flag or whatever somewhere !
		var reportedVersion_same_build_number_but_no_revision = new Version(reportedVersion.Major, reportedVersion.Minor, 0, Math.Max(reportedVersion.MinorRevision, (short)0));
		if (target_version > reportedVersion_same_build_number_but_no_revision) {
			return (true, false);
		}

		return (false, false);
	}
}
