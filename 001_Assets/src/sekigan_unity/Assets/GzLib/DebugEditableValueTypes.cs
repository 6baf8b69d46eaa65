namespace Priratix
{
    /// <summary>
    /// デバッグ画面で編集する値の種類.
    /// </summary>
    public enum DebugEditableValueTypes {
        Bool,
        Integer,
        Float,
        SelectionOfEnum,
        SelectionOfEnumFlags,
        Children,
    }
}
