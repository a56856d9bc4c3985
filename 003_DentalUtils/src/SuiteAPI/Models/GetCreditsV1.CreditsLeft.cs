namespace Dental.Utils.SuiteAPI.Models;

public partial class GetCreditsV1
{
    /// <summary>
    /// Own credits left and credits from outside, shown side by side (not summed).
    /// </summary>
    public int CreditsLeft;
    public int ExternalCredits;

    /// <summary>
    /// What one use costs, in credits to pay and their currency.
    /// </summary>
    public UsageCost? CreditUsageCost;

    public class UsageCost
    {
        public int CreditsToPay;
        public string? Currency;
    }
}
