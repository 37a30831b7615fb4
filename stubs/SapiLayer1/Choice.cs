// Stand-in for SapiLayer1.Choice of the outside diagnostics library SapiLayer1: one named value of an enumerated item.
namespace SapiLayer1
{
    public class Choice
    {
        public Choice(string name, object rawValue)
        {
            Name = name;
            RawValue = rawValue;
        }

        public string Name { get; private set; }

        public object RawValue { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
