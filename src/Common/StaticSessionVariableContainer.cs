/*
 * Holds a shared list of session variables and empties it through Clear.
 */
using System.Collections.Generic;

namespace EVLETEC.Wonderland
{
    public static class StaticSessionVariableContainer
    {
        public static List< IStaticSessionVariable > Statics = new List< IStaticSessionVariable >();

        public static void  Clear()
        {
            // Each pass handles index 0, so the loop ends only if ClearVar removes its own entry
            // from Statics.
            while ( Statics.Count > 0 )
            {
                if ( Statics[ 0 ] != null )
                {
                    Statics[ 0 ].ClearVar();
                }
                else
                {
                    Statics.RemoveAt( 0 );
                }
            }
        }
    }
}
