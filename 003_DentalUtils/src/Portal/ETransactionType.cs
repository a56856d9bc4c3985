namespace Dental.Utils.Portal
{
    /// <summary>
    /// All types of transactions, typically sales of products.
    /// </summary>
    public enum ETransactionType
    { 
        /// <summary>
        /// Written in hex like flags, but the type has no Flags attribute and 0 is a real
        /// transaction type, not "none".
        /// </summary>
        LicenseActivated    = 0x0000,   // A new product license is used
        Storage             = 0x0001    // An additional (linked) storage space license has been activated
    }
}
