// Stand-in for SapiLayer1.IDiogenesDataItem of the outside diagnostics library SapiLayer1: what the library's
// instruments, ECU infos, parameters, services and fault codes have in common, through which the program lists
// them in its qualifier trees. Items whose description gives no group, units or choices have empty ones.
namespace SapiLayer1
{
    public interface IDiogenesDataItem
    {
        bool Visible { get; }

        string GroupName { get; }

        Channel Channel { get; }

        string Qualifier { get; }

        string Name { get; }

        string Units { get; }

        ChoiceCollection Choices { get; }
    }
}
