namespace Plugin.App.Models
{
    /// <summary>
    /// The terminal server settings, kept as XML by the configuration service.
    /// </summary>
    public class DejavooConfig
    {
        public string Server { get; set; }

        public DejavooTerminal[] Terminals { get; set; }
    }

    public class DejavooTerminal
    {
        public string Tpn { get; set; }

        public string AuthKey { get; set; }

        public string MerchantNumber { get; set; }

        /// <summary>
        /// The terminal that takes the front's own card sales.
        /// </summary>
        public bool IsMain { get; set; }
    }
}
