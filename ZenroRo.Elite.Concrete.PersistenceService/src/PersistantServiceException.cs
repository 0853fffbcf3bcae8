/*
 * Wraps directory setup failures, keeping the underlying error as the inner exception.
 */
namespace ZenroRo.Elite.Concrete.PersistenceServicesV2;
public class PersistantServiceException : Exception
{
	public PersistantServiceException(string message, Exception innerException) : base(message, innerException)
	{

	}
}
