/*
 * Contract for types that write themselves to bytes and read themselves back from a byte array at
 * a given offset.
 */
namespace EVLETEC.Wonderland
{
    public interface IBinary
    {
        byte[] GetBytes();
        int FromBytes(byte[] origin, int seek);
    }
}
