/*
 * Lists thirteen encryption types numbered from 0, so Any is the default value.
 */
using System.Security.Cryptography;

namespace EvroRia.Security.Cryptography
{
    public enum EncryptionType
    {
        Any,
        Detroit,
        Aes,
        RijndaelManaged,
        Symantec,
        XorCompress,
        XorOnly,
        Data,
        DataIntegrityCheck,
        EXCHANGE,
        EXCHANGE_BACKWARDCOMPATIBLE,
        Legacy,
        Unique
    }
}
