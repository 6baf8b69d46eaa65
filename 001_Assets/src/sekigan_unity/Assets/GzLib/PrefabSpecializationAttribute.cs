using System;

namespace Priratix
{
    /// <summary>
    /// プレハブの特殊化コンポーネントであることを示す.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PrefabSpecializationAttribute : Attribute {
    }
}
