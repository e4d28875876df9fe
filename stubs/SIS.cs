// Stand-in for the billing plug-in SIS (Simple IAP System): nothing is ever paid. PurchaseProduct reports a failure
// through purchaseFailedEvent on the next frame; purchaseSucceededEvent exists but is never raised.
using System;
using UnityEngine;

namespace SIS
{
	public class IAPManager
	{
		public static event Action<string> purchaseSucceededEvent;
		public static event Action<string, string> purchaseFailedEvent;

		public static void PurchaseProduct(string productId)
		{
			Engine.InvokeNextFrame(() =>
			{
				if (purchaseFailedEvent == null)
					return;
				foreach (Delegate d in purchaseFailedEvent.GetInvocationList())
				{
					// a listener whose owner was destroyed (e.g. by Engine.Reset) no longer hears
					UnityEngine.Object owner = d.Target as UnityEngine.Object;
					if (!ReferenceEquals(owner, null) && owner == null)
						continue;
					((Action<string, string>)d)(productId, "not paid");
				}
			});
		}
	}

	public class DBManager
	{
		public static bool isPurchased(string id)
		{
			return false;
		}
	}
}
