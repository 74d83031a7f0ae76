/*
 * A package lists attribute types that PrebuildAttribute merges into its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace EVLETEC.Wonderland {
    public interface PrebuildPackage {
        Type[] Attributes { get; }
    }
}
