using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's store: the products of PlatformSettings, bought through the publisher SDK's payment
/// (ASCSDKBridge.InitiatePurchase), whose answer comes back as ProcessPurchase or OnPurchaseFailed.
/// One purchase at a time.
/// </summary>
public class IAPController : MonoBehaviour
{
	public class ExtraInfo
	{
		/// <summary>
		/// Fraction off the regular product, e.g. 0.33.
		/// </summary>
		public float f_discount;
	}

	public static Action OnFinishedInitialization;
	public static Action<InAppPurchaseInfo> OnPurchaseSuccess;

	static IAPController s_instance;

	public bool b_inited;
	public List<InAppPurchaseInfo> l_restoredPurchases = new List<InAppPurchaseInfo>();

	List<CN_PB.Product> l_products = new List<CN_PB.Product>();

	CN_PB.Product pendingProduct;
	Action<CN_PB.Product, string> a_pendingSuccess;
	Action a_pendingFail;

	public static IAPController GetInstance()
	{
		if (s_instance == null)
		{
			GameObject _go = new GameObject("IAPController");
			DontDestroyOnLoad(_go);
			s_instance = _go.AddComponent<IAPController>();
		}
		return s_instance;
	}

	/// <summary>
	/// Loads the store's products; OnFinishedInitialization follows on a later frame.
	/// </summary>
	public void InitIAP()
	{
		if (b_inited)
			return;
		StartCoroutine(_InitIAP());
	}

	IEnumerator _InitIAP()
	{
		yield return null;

		l_products.Clear();
		InAppPurchaseInfo[] _infos = PlatformSettings.currentPlatform.inAppPurchaseInfo;
		for (int i = 0; i < _infos.Length; i++)
		{
			l_products.Add(new CN_PB.Product {
				// The publisher's products are numbered.
				id = i + 1,
				s_name = _infos[i].ID,
				s_desc = _infos[i].productIdentifier,
				f_cost = _infos[i].f_price,
				definition = new CN_PB.ProductDefinition { storeSpecificId = _infos[i].productIdentifier },
				metadata = new CN_PB.ProductMetadata { localizedPriceString = "¥" + _infos[i].f_price.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) }
			});
		}
		b_inited = true;
		Debug.Log("IAP: " + l_products.Count + " products");

		if (OnFinishedInitialization != null)
			OnFinishedInitialization();
	}

	public CN_PB.Product getStoreKitProduct(string _productIdentifier)
	{
		return l_products.Find(__x => __x.definition.storeSpecificId == _productIdentifier);
	}

	public CN_PB.Product getStoreKitProductByID(string _ID)
	{
		InAppPurchaseInfo _info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(_ID);
		return _info == null ? null : getStoreKitProduct(_info.productIdentifier);
	}

	public bool hasStoreKitProductByID(string _ID)
	{
		return getStoreKitProductByID(_ID) != null;
	}

	public ExtraInfo getExtraInfo(string _ID)
	{
		InAppPurchaseInfo _info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(_ID);
		return new ExtraInfo { f_discount = _info == null ? 0f : _info.f_percent_off / 100f };
	}

	public bool HasBoughtAnyIAP()
	{
		return l_products.Exists(__x => __x.hasReceipt);
	}

	public void purchaseProductByID(string _ID, int _quantity, string _payload, Action<CN_PB.Product, string> _success, Action _fail, Action _cancel)
	{
		InAppPurchaseInfo _info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(_ID);
		purchaseProduct(_info == null ? null : _info.productIdentifier, _quantity, _payload, _success, _fail, _cancel);
	}

	/// <summary>
	/// Asks the SDK to pay for the product; _success or _fail follows when it answers. _cancel is
	/// never called: the SDK reports a cancelled payment as failed.
	/// </summary>
	public void purchaseProduct(string _productIdentifier, int _quantity, string _payload, Action<CN_PB.Product, string> _success, Action _fail, Action _cancel)
	{
		CN_PB.Product _product = getStoreKitProduct(_productIdentifier);
		if (!b_inited || _product == null || pendingProduct != null || ASCSDKBridge.Instance == null)
		{
			Debug.Log("IAP: cannot buy " + _productIdentifier + " now");
			if (_fail != null)
				_fail();
			return;
		}

		pendingProduct = _product;
		a_pendingSuccess = _success;
		a_pendingFail = _fail;
		ASCSDKBridge.Instance.InitiatePurchase(_product);
	}

	/// <summary>
	/// The SDK's answer for a paid product (_id is the product's number): the goods are handed out
	/// through OnPurchaseSuccess, then the buyer's callback runs.
	/// </summary>
	public void ProcessPurchase(string _id)
	{
		CN_PB.Product _product = l_products.Find(__x => __x.id.ToString() == _id);
		if (_product == null)
		{
			Debug.LogError("IAP: paid for unknown product " + _id);
			return;
		}

		InAppPurchaseInfo _info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(_product.s_name);
		if (_info.type == IAPItemType.NonConsumable)
			_product.hasReceipt = true;
		Debug.Log("IAP: bought " + _info.ID);

		if (OnPurchaseSuccess != null)
			OnPurchaseSuccess(_info);

		if (pendingProduct == _product)
		{
			Action<CN_PB.Product, string> _success = a_pendingSuccess;
			ClearPending();
			if (_success != null)
				_success(_product, "{\"Store\":\"ASCSDK\",\"ProductId\":\"" + _product.definition.storeSpecificId + "\"}");
		}
	}

	public void OnPurchaseFailed(string _id)
	{
		Debug.Log("IAP: purchase failed " + _id);
		if (pendingProduct == null || pendingProduct.id.ToString() != _id)
			return;

		Action _fail = a_pendingFail;
		ClearPending();
		if (_fail != null)
			_fail();
	}

	/// <summary>
	/// Lists the bought products that stay owned (l_restoredPurchases).
	/// </summary>
	public void restoreCompletedTransactions(Action _success, Action _fail)
	{
		if (!b_inited)
		{
			if (_fail != null)
				_fail();
			return;
		}

		l_restoredPurchases = new List<InAppPurchaseInfo>();
		for (int i = 0; i < l_products.Count; i++)
		{
			if (l_products[i].hasReceipt)
				l_restoredPurchases.Add(PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(l_products[i].s_name));
		}
		if (_success != null)
			_success();
	}

	void ClearPending()
	{
		pendingProduct = null;
		a_pendingSuccess = null;
		a_pendingFail = null;
	}
}

namespace CN_PB
{
	/// <summary>
	/// A product as the store lists it.
	/// </summary>
	public class Product
	{
		public int id;
		public string s_name;
		public string s_desc;
		public float f_cost;
		public bool hasReceipt;
		public ProductDefinition definition;
		public ProductMetadata metadata;
	}

	public class ProductDefinition
	{
		public string storeSpecificId;
	}

	public class ProductMetadata
	{
		public string localizedPriceString;
	}
}
