using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace EVLETEC.Wonderland {
    /// <summary>
    /// Prebuild intermediate code generator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PrebuildAttribute : Attribute {

        /// <summary>
        /// Attribute types whose usages on methods and fields PrepareContent expands. Package types
        /// are flattened into the types they list.
        /// </summary>
        public Type[] Attributes;

        /// <summary>
        /// Contain the external file to generate the code.
        /// </summary>
        public string ExternalFilePath = "";

        /// <summary>
        /// This attributes's region.
        /// </summary>
        public string Region = "Prebuild";

        /// <summary>
        /// Initializes a new instance of the <see cref="PrebuildAttribute"/> class.
        /// This constructor will generate the intermediate code at "//#region Prebuild" of any class where this attribute will be found.
        /// </summary>
        public PrebuildAttribute() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrebuildAttribute"/> class.
        /// </summary>
        /// <param name="region">Name of the region where this attribute have to generate the code.</param>
        public PrebuildAttribute(string region) {
            Region = region;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrebuildAttribute"/> class.
        /// Allow to link any prebuild attributes to this attribute usage.
        /// </summary>
        /// <param name="attributes">The list of attribute types to link to this attribute usage.</param>
        public PrebuildAttribute(params Type[] attributes) {
            AddAttributesFromTypes(attributes);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrebuildAttribute"/> class.
        /// Allow to link any prebuild attributes to this attribute usage, and generate the code using the given region.
        /// </summary>
        /// <param name="region">Name of the region where this attribute have to generate the code.</param>
        /// <param name="attributes">The list of attribute types to link to this attribute usage.</param>
        public PrebuildAttribute(string region, params Type[] attributes) {
            Region = region;
            AddAttributesFromTypes(attributes);
        }

        /// <summary>
        /// Adds the attributes from types to the <see cref="Attributes"/> attributes list.
        /// </summary>
        /// <param name="attributes">Attributes.</param>
        private void AddAttributesFromTypes(Type[] attributes) {
            List<Type> tmpAttributes = new List<Type>();
            foreach (Type attribute in attributes) {
                // A package is created through Activator, so it needs a parameterless constructor.
                // Its list is appended without being checked.
                if (typeof(PrebuildPackage).IsAssignableFrom(attribute)) {
                    tmpAttributes = tmpAttributes.Concat(((PrebuildPackage)Activator.CreateInstance(attribute)).Attributes).ToList();
                }
                else if (typeof(InheritPrebuildAttribute).IsAssignableFrom(attribute)) {
                    tmpAttributes.Add(attribute);
                }
            }
            Attributes = tmpAttributes.ToArray();
        }

        /// <summary>
        /// Add References if needed between two ScriptInfos
        /// </summary>
        /// <returns>Return if the second ScriptInfo must become a new reference of the first one</returns>
        /// <param name="scriptInfo1">The concerned ScriptInfo</param>
        /// <param name="scriptInfo2">The second ScriptInfo</param>
        public virtual bool AddReference(ScriptInfos scriptInfo1, ScriptInfos scriptInfo2) {
            // The default links nothing, so WriteContent never delays scripts of this attribute.
            return false;
        }

        /// <summary>
        /// Define a standard method and assign it with a new name and a new content. Also it can become public.
        /// </summary>
        /// <returns></returns>
        /// <param name="methodInfo">Method info.</param>
        /// <param name="newName">New name.</param>
        /// <param name="newContent">New content.</param>
        /// <param name="forcePublic">If set to <c>true</c> force public.</param>
        public static string BaseMethod(MethodInfo methodInfo, string newName, string newContent, bool forcePublic = false, string[] ignoredParams = null) {
            return BaseMethod(UnityBitConverter.GetStringOfType(methodInfo.ReturnType), methodInfo, newName, newContent, forcePublic, ignoredParams);
        }

        /// <summary>
        /// Define a standard method and the specified return type, assign it with a new name and a new content. Also it can become public.
        /// </summary>
        /// <returns></returns>
        /// <param name="typestr">Typestr.</param>
        /// <param name="methodInfo">Method info.</param>
        /// <param name="newName">New name.</param>
        /// <param name="newContent">New content.</param>
        /// <param name="forcePublic">If set to <c>true</c> force public.</param>
        public static string BaseMethod(string typestr, MethodInfo methodInfo, string newName, string newContent, bool forcePublic = false, string[] ignoredParams = null) {
            string parameters = "";
            foreach (ParameterInfo param in methodInfo.GetParameters()) {
                // Parameters are matched by name. Skipped ones leave no separator behind.
                if (ignoredParams != null && ignoredParams.Contains(param.Name)) continue;
                if (parameters.Length > 0) {
                    parameters += ", ";
                }
                parameters += UnityBitConverter.GetStringOfType(param.ParameterType) + " " + param.Name;
            }
            // Anything not public and not private becomes "protected", internal included. For
            // example, a private static method renamed "Bar" starts "static private <type> Bar(".
            return (methodInfo.IsStatic ? "static " : "") + (methodInfo.IsPublic || forcePublic ? "public " : methodInfo.IsPrivate ? "private " : "protected ") + typestr + " " + newName + "(" + parameters + ") {" + Environment.NewLine +
                                   newContent + Environment.NewLine +
                                   "}";
        }

        public static string Template(string tpl, params Tuple<string, string>[] variables) {
            // Only leading and trailing newlines are trimmed, so indentation inside the template
            // survives.
            tpl = tpl.Trim(new char[] { '\n', '\r' });
            foreach (Tuple<string, string> variable in variables) {
                // Pairs are applied in order. A value that contains a later "${key}" is expanded
                // too, and unknown placeholders stay as they are.
                tpl = tpl.Replace("${" + variable.Item1 + "}", variable.Item2);
            }
            return tpl;
        }

        /// <summary>
        /// Arguments alternate key, value, and a trailing key without a value is ignored. For
        /// example, Template("${a}+${b}", "a", "1", "b", "2") gives "1+2".
        /// </summary>
        public static string Template(string tpl, params string[] variables) {
            List<Tuple<string, string>> variablesList = new List<Tuple<string, string>>();
            string tmpVarKey = null;
            foreach (string variable in variables) {
                if (tmpVarKey == null) {
                    tmpVarKey = variable;
                } else {
                    variablesList.Add(Tuple.Create(tmpVarKey, variable));
                    tmpVarKey = null;
                }
            }
            return Template(tpl, variablesList.ToArray());
        }
    }
}
