/*
 * Pairs an ECU name with a list name; both are fixed once constructed and are exposed read-only.
 */
namespace EvroRia.Adr
{
    internal class ServiceList
    {
        string ecu;
        string list;

        public string Ecu
        {
            get
            {
                return ecu;
            }
        }

        public string List
        {
            get
            {
                return list;
            }
        }

        public ServiceList(string ecu, string list)
        {
            this.ecu = ecu;
            this.list = list;
        }

        public override string ToString()
        {
            // With ecu "A" and list "B" this gives "A.B"; a null part shows as empty text.
            return ecu + "." + list;
        }
    }
}
