/*
 * Subscribes to SIS.IAPManager's purchase events while enabled and unsubscribes when disabled.
 * Results are forwarded only when a MainMenuMgr instance exists; otherwise they are dropped. On
 * failure, the result popup receives the error message rather than the product id.
 */
using UnityEngine;

// 결제 결과를 받아 메인 메뉴의 결과 팝업으로 넘긴다. 타이틀의 _InAppManagerPrefab에 붙어 씬이 바뀌어도 남는다.
public class IAPListener : MonoBehaviour
{
	void OnEnable()
	{
		SIS.IAPManager.purchaseSucceededEvent += HandleSuccessfulPurchase;
		SIS.IAPManager.purchaseFailedEvent += HandleFailedPurchase;
	}

	void OnDisable()
	{
		SIS.IAPManager.purchaseSucceededEvent -= HandleSuccessfulPurchase;
		SIS.IAPManager.purchaseFailedEvent -= HandleFailedPurchase;
	}

	private void HandleSuccessfulPurchase(string productId)
	{
		if (MainMenuMgr.instance != null)
		{
			MainMenuMgr.instance.OpenPurchaseResult(true, productId);
		}
	}

	private void HandleFailedPurchase(string productId, string message)
	{
		if (MainMenuMgr.instance != null)
		{
			MainMenuMgr.instance.OpenPurchaseResult(false, message);
		}
	}
}
