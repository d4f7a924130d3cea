/*
 * Exposes one InterfaceBroker, which is passed through every marshaller's Encode and Decode.
 */
namespace Ixvera.IFace.Csi
{
    public interface IInterfaceBrokers
    {
        InterfaceBroker Csi { get; }
    }
}
