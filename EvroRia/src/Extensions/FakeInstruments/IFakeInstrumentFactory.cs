using SapiLayer1;

namespace EvroRia.Extensions.FakeInstruments
{
    /// <summary>
    /// Defines the public members expected for a Fake Instrument Factory.
    /// </summary>
    public interface IFakeInstrumentFactory
    {
        /// <summary>
        /// Qualifier strings this factory accepts as the first argument to Create.
        /// </summary>
        string[] GetQualifiers();
        FakeInstrument Create(string qualifier, ChannelBaseCollection channels);
    }
}
