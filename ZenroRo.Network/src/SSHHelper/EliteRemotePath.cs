/*
 * Holds a path relative to the device's base directory; FTPPath returns that same text, and only
 * this assembly can create one.
 */
namespace ZenroRo.Network.SSHHelper;
public class EliteRemotePath
{
	internal EliteRemotePath(string relativeDOSpath)
    {
        this.RelativeDOSpath = relativeDOSpath;
    }

    public string FTPPath => this.RelativeDOSpath;

	public string RelativeDOSpath { get; }
}
