namespace EVLETEC.Wonderland
{
    /// <summary>
    /// A static value registered in StaticSessionVariableContainer, cleared with the session
    /// </summary>
    public interface IStaticSessionVariable
    {
        /// <summary>
        /// Reset the value and remove it from StaticSessionVariableContainer.Statics
        /// </summary>
        void ClearVar();
    }
}
