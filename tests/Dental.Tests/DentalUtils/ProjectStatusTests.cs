/*
 * Checks the mapping between portal status keys and EDentalProjectStatus values in both
 * directions. It checks that keys match only with exact case, that GetAllStatus lists each status
 * once, and how PortalServices combines two results.
 */
using Dental.Utils.Core;
using Dental.Utils.Portal;
using Xunit;

namespace Dental.Tests.DentalUtils
{
    public class ProjectStatusTests
    {
        [Fact]
        public void PortalStatusKeyIsMappedToItsStatusAndBack()
        {
            // The key is lower case, while the display name is capitalised.
            var scanned = DentalProjectStatus.GetByKey("scanned");
            Assert.Equal(EDentalProjectStatus.Scanned, scanned.Status);
            Assert.Equal("Scanned", scanned.DisplayName);

            Assert.Equal("canceled", DentalProjectStatus.GetByEnum(EDentalProjectStatus.Canceled).Name);
        }

        [Fact]
        public void UnknownOrDifferentlyCasedKeysHaveNoStatus()
        {
            Assert.Null(DentalProjectStatus.GetByKey("unknown"));
            // "Created" fails only because of its capital C, which shows that lookup is
            // case-sensitive.
            Assert.Null(DentalProjectStatus.GetByKey("Created"));
        }

        [Fact]
        public void EveryMappedStatusIsListedOnce()
        {
            var all = DentalProjectStatus.GetAllStatus();
            // If the distinct statuses are as many as the entries, no status appears twice.
            Assert.Equal(all.Count, all.Select(s => s.Status).Distinct().Count());
            Assert.Contains(all, s => s.Name == "readyfordispatch" && s.Status == EDentalProjectStatus.ReadyForDispatch);
        }

        [Fact]
        public void BatchResultKeepsAFailureAfterASuccess()
        {
            // Worst must return NotFound when a success comes first.
            Assert.Equal(EResult.NotFound, PortalServices.Instance.Worst(EResult.Success, EResult.NotFound));
        }
    }
}
