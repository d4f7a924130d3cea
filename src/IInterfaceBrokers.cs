using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;
using Ixvera.IFace.Csi;

namespace Ixvera.IFace.Csi
{
    /// <summary>
    /// Supplies the broker passed through every marshaller call.
    /// </summary>
    public interface IInterfaceBrokers
    {
        InterfaceBroker Csi { get; }
    }
}
