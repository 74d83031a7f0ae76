namespace EVLETEC.Wonderland
{
    /// <summary>
    /// A component ordered by its Index among the components of its type
    /// </summary>
    public interface IIndexabled
    {
        int Index { get; set; }
    }
}
