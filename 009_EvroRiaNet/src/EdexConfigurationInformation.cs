namespace EvroRia.Net {
  using Common;
  using Security;
  using Security.Cryptography;

  using Crypto = Security.Cryptography;
}
