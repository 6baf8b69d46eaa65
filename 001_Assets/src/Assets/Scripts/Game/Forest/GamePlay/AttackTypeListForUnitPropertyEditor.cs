#if DEBUG
namespace Forest
{
    /// <summary>
    /// デバッグ画面のプロパティエディタ (DebugEditable の Class に指定する目印).
    /// </summary>
    public class AttackTypeListForUnitPropertyEditor
    {
    }
}
#endif
