/*
 * Publishes whether the machine has internet access as a property on a lazily created singleton,
 * seeded from NetworkInterface and then refreshed on every NetworkStatusChanged event.
 */
using System.Net.NetworkInformation;
using Windows.Networking.Connectivity;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core
{
	[Singleton]
	public class InternetAvailability
	{
		public static InternetAvailability Instance => Nested.SingletonInstance;

		public readonly Property<bool> IsAvailable = new();

		public InternetAvailability()
		{
			IsAvailable.Set(NetworkInterface.GetIsNetworkAvailable(), false, true, true);
			PostCtor();
		}

		private void PostCtor()
		{
			NetworkInformation.NetworkStatusChanged += _ => SetState();
			SetState();
		}

		private void SetState()
		{
			var v = NetworkInformation.GetInternetConnectionProfile();

			// A null profile means no connection; only the InternetAccess level reports true.
			IsAvailable.Set(v != null && v.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess, false, true, true);
		}

		private class Nested
		{
			internal static readonly InternetAvailability SingletonInstance = new();

			/// <summary>
			/// The explicit static constructor keeps SingletonInstance from being created before
			/// Nested is first touched.
			/// </summary>
			static Nested()
			{
			}
		}
	}
}
