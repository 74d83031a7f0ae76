using UnityEngine;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// A component managed by a WonderlandManagerEditor: shown as a tab with its title and icon
    /// </summary>
    public interface IManagedComponent
    {
        /// <summary>
        /// Label of this component's tab.
        /// </summary>
        string EditorTitle { get; }

        /// <summary>
        /// Icon of the tab, if null the embedded icon at IconPath is used
        /// </summary>
        Texture2D EditorIcon { get; }

        /// <summary>
        /// Used only when EditorIcon is null.
        /// </summary>
        string IconPath { get; }
    }
}
