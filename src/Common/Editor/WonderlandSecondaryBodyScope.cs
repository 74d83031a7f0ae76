namespace EVLETEC.Wonderland
{
	/// <summary>
	/// Body of the sections after the first one of a Wonderland window (no background unless given)
	/// </summary>
	public class WonderlandSecondaryBodyScope : WonderlandBodyScope
	{
		/// <summary>
		/// No scroll offset is passed, so a given background is always drawn at the top of the
		/// section.
		/// </summary>
		public WonderlandSecondaryBodyScope(string backgroundImage = null) : base(backgroundImage)
		{
		}
	}
}
