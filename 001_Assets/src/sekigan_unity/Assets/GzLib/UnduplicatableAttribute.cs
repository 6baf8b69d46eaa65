using System;

namespace Priratix
{
    /// <summary>
    /// 複製してはいけないフィールドを示す.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class UnduplicatableAttribute : Attribute {
    }
}
