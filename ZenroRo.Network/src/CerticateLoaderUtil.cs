/*
 * Finds an embedded resource of the executing assembly by the ending of its manifest name and
 * returns it as an already completed task holding the stream.
 */
using System.Reflection;
namespace ZenroRo.Network;
public static class CerticateLoaderUtil
{
	public static Task<Stream> PemCertificateStream(string username)
	{
        return GetResourceStreamAsync($"DefaultUser.openssh.pem");
	}
    private static Task<Stream> GetResourceStreamAsync(string resourceNameSuffix)
    {
        var assembly = Assembly.GetExecutingAssembly();

        string resourceName;

        try
        {
            // Single throws when no name ends with the suffix and also when several do; the catch
            // below rewraps either case with the full list of resource names.
            resourceName = assembly.GetManifestResourceNames()
            .Where(x => x.EndsWith(resourceNameSuffix))
            .Single();
        }

        catch (System.InvalidOperationException w)
        {
            throw new ApplicationException($"resourceNameSuffix {resourceNameSuffix} " +
                $"not found in {string.Join(", ", assembly.GetManifestResourceNames())}",w);
			 
        }

        return Task.FromResult(assembly.GetManifestResourceStream(resourceName));
    }
}
