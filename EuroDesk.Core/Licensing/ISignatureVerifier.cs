/*
 * Checks a signature over the data bytes against a public key, returning true or false.
 */
namespace EuroDesk.Core.Licensing;

public interface ISignatureVerifier
{
    bool Verify(byte[] data, byte[] signature, byte[] publicKey);
}
