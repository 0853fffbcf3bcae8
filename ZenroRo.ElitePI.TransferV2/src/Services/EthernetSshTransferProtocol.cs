/*
 * Declares a public class whose only member is an empty parameterless constructor.
 */
namespace ZenroRo.ElitePI.TransferV2.Services
{
    public class EthernetSshTransferProtocol
    {
        public EthernetSshTransferProtocol()
        {
        }
    }
}
