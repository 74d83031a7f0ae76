/*
 * Contract for identifiers that can be written out as bytes.
 */
namespace EVLETEC.Wonderland
{
    public interface IGID
    {
        byte[] GetBytes();
    }
}
