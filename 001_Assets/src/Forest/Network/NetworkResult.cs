namespace Forest {
    /// <summary>
    /// ネットワーク処理の結果です. サーバーは同じ値を整数で返します.
    /// </summary>
    public enum NetworkResult {
        Success = 0,
        ParseError = 1,
        Unknown = 2,
        InternalError = 3,
        OldVersion = 4,
        NetworkError = 5,
        InvalidRequest = 6,
        UserNotFound = 7,
        InvalidSessionID = 8,
        SessionTimeout = 9,
        Authorization = 10,
        AccountBanned = 11,
        Maintenance = 12,
        MaintenanceEnd = 13,
        PostIsEmpty = 14,
        InvalidMovingID = 15,
        Verification = 16,
    }
}
