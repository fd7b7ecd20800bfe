namespace AuditorNET {
    /// <summary>
    /// The command names of the feed's messages. HandleData upper-cases the name it reads before
    /// it compares, so a feed command matches in any case.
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
