using System.Linq;
using System.Threading.Tasks;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>True when every status in the result is true (also for an empty result).</summary>
        public static async Task<bool> TotalStatus(this Task<bool[]> statuses) => (await statuses).All(s => s);
    }
}
