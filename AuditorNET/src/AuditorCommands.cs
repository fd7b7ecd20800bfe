namespace AuditorNET {
    /// <summary>
    /// These command names are plain string constants, so feed commands must match them exactly,
    /// including case.
    /// </summary>
    public struct AuditorCommands {
        public const string CHANGEACCOUNTNUMBER = "CHANGEACCOUNTNUMBER";
        public const string DELETERX = "DELETERX";
        public const string SENDCHARGE = "SENDCHARGE";
        public const string SENDCUST = "SENDCUST";
        public const string SENDRX = "SENDRX";
        public const string UPDATEAR = "UPDATEAR";
    }
}
