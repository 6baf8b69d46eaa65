namespace Forest
{
    /// <summary>
    /// ユニットの属性.
    /// </summary>
    public enum Element
    {
        None,
        Fire,
        Ice,
        Thunder,
        Saint,
    }
}
