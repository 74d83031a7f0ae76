using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace EVLETEC.Wonderland {
    /// <summary>
    /// Define the base behaviour for all attributes that can access to the prebuild system.
    /// </summary>
    public class InheritPrebuildAttribute : Attribute {

        /// <summary>
        /// Before the specified scriptInfo.
        /// </summary>
        /// <returns>The code.</returns>
        /// <param name="scriptInfo">Script info.</param>
        public virtual string Before(ScriptInfos scriptInfo) {
            // Empty means nothing is inserted. PrepareContent calls this once per pass (methods,
            // then fields), just before the first member that carries this attribute.
            return "";
        }

        /// <summary>
        /// Gets the content of the method. Allow to generate code for the method, or to replace it by external calls.
        /// </summary>
        /// <returns>The content.</returns>
        /// <param name="methodInfo">Method info.</param>
        /// <param name="scriptInfo">Script info.</param>
        /// <param name="methID">Meth ID.</param>
        /// <param name="elementUID">Element U id.</param>
        public virtual string GetContent(MethodInfo methodInfo, ScriptInfos scriptInfo, uint methID, uint elementUID) {
            // methID counts every attribute match on a method of this script, so a method with two
            // linked attributes uses two IDs. elementUID keeps counting across all scripts in one
            // Start run.
            return "";
        }

        /// <summary>
        /// Gets the content of the field. Allow to generate code for the field, or to replace it by external calls.
        /// </summary>
        /// <returns>The content.</returns>
        /// <param name="fieldInfo">Field info.</param>
        /// <param name="scriptInfo">Script info.</param>
        /// <param name="fieldID">Field I.</param>
        /// <param name="elementUID">Element U id.</param>
        public virtual string GetContent(FieldInfo fieldInfo, ScriptInfos scriptInfo, uint fieldID, uint elementUID) {
            return "";
        }

        /// <summary>
        /// After the specified scriptInfo.
        /// </summary>
        /// <returns>The code.</returns>
        /// <param name="scriptInfo">Script info.</param>
        public virtual string After(ScriptInfos scriptInfo) {
            // Called once per pass, right after the last member that carries this attribute.
            return "";
        }

        /// <summary>
        /// True once AddReference has linked another script. WriteContent then holds this script
        /// back until every referenced script is ready.
        /// </summary>
        protected bool HasReference(ScriptInfos scriptInfo) {
            return scriptInfo.References.Count > 0;
        }
    }
}
