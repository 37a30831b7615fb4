namespace EvroRia.Net {
  using Common;
  using Security;
  using Security.Cryptography;
  using EvroRia.Common.Ecu;

  using Crypto = Security.Cryptography;
}
