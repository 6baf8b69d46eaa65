namespace Forest
{
    /// <summary>
    /// 性別.
    /// </summary>
    public enum Gender
    {
        Male,
        Female,
    }
}
