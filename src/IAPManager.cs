/*
 * Wraps Unity IAP behind static methods. The one MonoBehaviour instance acts as the store listener
 * and hosts coroutines. InitIAP registers the item library's products and raises a flag that
 * OnInitialized or OnInitializeFailed lowers; LoadAppStore waits on that flag. A purchase starts
 * in InitiateProductPurchase, which stores the caller's callback. The store then answers through
 * ProcessPurchase or OnPurchaseFailed, which invoke that callback. Ownership is kept in
 * PurchaseInventorySave as the value 1 under the product ID.
 */
using UnityEngine;
using System;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using System.Collections;

public class IAPManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Product IDs sent to the store. FULLVERSION_REWARD is a save key marking that the one-time
    /// full-version bonus was granted.
    /// </summary>
    public static string FULLVERSION_PRODUCTID = "racethesun_full_game";
    public static string TRI_DOUBLER_PRODUCTID = "tri_doubler";
    public static string FULLVERSION_REWARD = "full_version_reward";
    public static string TESTING_ID = "testing_full_unlock";

    /// <summary>
    /// Price text returned while no store controller exists yet.
    /// </summary>
    private static string m_defaultPriceString = "$*.**";

    /// <summary>
    /// One callback shared by all purchases. Each InitiateProductPurchase call replaces it, and it
    /// is never cleared, so results go to whoever stored it last.
    /// </summary>
    private static System.Action<bool, string, string> mFullGamePurchaseCompleteCallback;
    private static string m_LastTransactionID;
    private bool m_PurchaseInProgress;
    /// <summary>
    /// True from the start of InitIAP until either initialization callback runs. CheckStoreIsReady
    /// polls it.
    /// </summary>
    private static bool m_InitializingIAPStore;
    private static bool mIsDemoMode = true;

    /// IAP STORE
    /////////////////////////////////////////////////////////////////////
    // Unity IAP objects 
    private static IStoreController mStoreController;
    private static CrossPlatformValidator validator;
    private static IExtensionProvider mExtensions;
    ////////////////////////////////////////////////////////////////////

    static IAPManager _instance;

    bool initalized = false;

    void Start()
    {
        // The first instance to start becomes the static one. InitIAP passes it as the listener,
        // and LoadAppStore runs its coroutine on it.
        if (_instance == null)
            _instance = this;
            
    }

    void Update()
    {
    }

    public static void InitIAP()
    {
        // When offline it returns without raising the flag, so IsStoreReady stays false and
        // CheckStoreIsReady does not wait.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        m_InitializingIAPStore = true;
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        // NONCONSUMABLE definitions register as NonConsumable, and every other type registers as
        // Consumable.
        foreach (PurchasableItemLibrary.IAPDefinition def in GameState.Instance().mItemLibrary.m_InAppPurchase)
        {
            builder.AddProduct(def.m_IAPID, def.m_Type == PurchasableItemLibrary.IAPType.NONCONSUMABLE ? ProductType.NonConsumable : ProductType.Consumable);
        }
        // Initialization is asynchronous, and its outcome arrives in OnInitialized or
        // OnInitializeFailed.
        UnityPurchasing.Initialize(_instance, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_InitializingIAPStore = false;
        mStoreController = controller;
        mExtensions = extensions;


    }

    public static void RestorePurchases(System.Action<bool, string> onComplete)
    {
        // mExtensions is only set in OnInitialized, so this must run after the store is
        // initialized. On success it reports (true, ""), and otherwise a fixed message.
        mExtensions.GetExtension<UnityEngine.Purchasing.IAppleExtensions>().RestoreTransactions((result) => { if (result) onComplete(true, ""); else onComplete(false, "Can not restore purchases."); });

    }

    public static bool IsProductAvailable(string productID)
    {
        // Before initialization it answers true, so the product can still be offered. After that,
        // unknown IDs give false and known IDs give the store's availability.
        if (mStoreController == null)
        {
            return true;
        }


        Product product = mStoreController.products.WithID(productID);
        if (product == null)
        {
            return false;
        }


        return product.availableToPurchase;

    }

    public static string GetProductPriceString(string productID)
    {

        // Gives the placeholder before init, an empty string for an unknown ID, and otherwise the
        // store's localized price.
        if (mStoreController == null)
        {
            return m_defaultPriceString;
        }


        Product product = mStoreController.products.WithID(productID);
        if (product == null)
        {
            return "";

        }


        return product.metadata.localizedPriceString;




    }

    public static void InitiateProductPurchase(string productID, System.Action<bool, string, string> onComplete)
    {
        // The callback is stored before the product check, so a later store result reaches it. A
        // missing or unavailable product calls onComplete(false, ...) at once. mStoreController is
        // dereferenced, so the store must be initialized first.
        mFullGamePurchaseCompleteCallback = onComplete;


        Product product = mStoreController.products.WithID(productID);
        if (product != null && product.availableToPurchase)
        {
            Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

            mStoreController.InitiatePurchase(product);
        }
        else
        {

            Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            onComplete(false, "Full game purchase: FAIL. Not purchasing product, either is not found or is not available for purchase", productID);


        }
    }

    public static bool IsStoreReady()
    {
        return !m_InitializingIAPStore && mStoreController != null;
    }

    public static void LoadAppStore(System.Action<bool, string> onComplete)
    {
        // Static callers get their answer later, through onComplete, once the coroutine finishes.
        _instance.StartCoroutine(_instance.CheckStoreIsReady(onComplete));
    }

    /// <summary>
    /// Offline fails at once with no dialog. Otherwise it shows a dialog and starts init only if
    /// init is neither running nor done. It then yields one frame at a time until the flag drops,
    /// closes the dialog, and succeeds only if a controller exists.
    /// </summary>
    IEnumerator CheckStoreIsReady(System.Action<bool, string> onComplete)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            onComplete(false, "Could not load IAP store, please make sure you are connected to the internet");
            yield break;
        }
        NGUIManager.Instance().Dialog("", "Loading IAP store, please make sure your internet is on.", DialogType.CANCEL);
        if (!m_InitializingIAPStore && mStoreController == null)
        {
            InitIAP();
        }

        while (m_InitializingIAPStore)
        {
            yield return null;
        }

        NGUIManager.Instance().DialogClose();
        if (mStoreController == null)
        {
            onComplete(false, "Could not load IAP store, please make sure you are connected to the internet");
            yield break;
        }

        onComplete(true, "");
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Lowering the flag ends the wait in CheckStoreIsReady, which then reports failure because
        // the controller is still null. The reason is only logged.
        m_InitializingIAPStore = false;

        Debug.Log("Billing failed to initialize!");
        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                // Ask the user if billing is disabled in device settings.
                Debug.Log("Billing disabled!");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                // Developer configuration error; check product metadata.
                Debug.Log("No products available for purchase!");
                break;
        }


    }

    /////////
    public bool ValidateReceiptAndUnlock(Product item)
    {
        // An IAPSecurityException returns false before anything is unlocked or saved.
        try
        {
            IPurchaseReceipt[] result = validator.Validate(item.receipt);
            Debug.Log("Receipt is valid. Contents:");
            foreach (IPurchaseReceipt productReceipt in result)
            {
                Debug.Log(productReceipt.productID);
                Debug.Log(productReceipt.purchaseDate);
                Debug.Log(productReceipt.transactionID);
            }
        }
        catch (IAPSecurityException ex)
        {
            Debug.Log("Invalid receipt, not unlocking content. " + ex);
            return false;
        }
        // A NonConsumable saves its own ID as 1, which HasProductBeenPurchased reads. The full
        // version also adds 500 tris once.
        if (item.definition.type == ProductType.NonConsumable)
        {


            if (item.definition.id == FULLVERSION_PRODUCTID)
            {
                Debug.Log("************************FULL VERSION HAS BEEN PURCHASED");

                // On a first purchase the key reads 0, so 500 tris are added and the key becomes
                // 1. A later restore reads 1 and adds nothing.
                if (PurchaseInventorySave.GetInt(FULLVERSION_REWARD, 0) == 0)
                {
                    Debug.Log("*****************************Reward has not been given - so giving it now");

                    GameState.Instance().AddTris(500, "purchase", false);
                    PurchaseInventorySave.SetInt(FULLVERSION_REWARD, 1, true);
                }
                else
                {
                    Debug.Log("*****************************Reward already given");
                }
            }



            PurchaseInventorySave.SetInt(item.definition.id, 1, true);

        }
        // Only the testing consumable has an effect, turning off demo mode. Other consumables are
        // not recorded and still return true.
        if (item.definition.type == ProductType.Consumable && item.definition.id == TESTING_ID)
        {


            mIsDemoMode = false;
            return true;
        }

        return true;
    }

    public static bool HasProductBeenPurchased(string id)
    {
        // A missing key reads as 0; only an exact 1 counts as owned.
        return PurchaseInventorySave.GetInt(id, 0) == 1;
    }

    /// <summary>
    /// Unity IAP calls this for each purchase, including ones not started by
    /// InitiateProductPurchase.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.Log("********************Purchase OK: " + e.purchasedProduct.definition.id);
        Debug.Log("Receipt: " + e.purchasedProduct.receipt);

        m_LastTransactionID = e.purchasedProduct.transactionID;
        m_PurchaseInProgress = false;
        bool validPurchase = ValidateReceiptAndUnlock(e.purchasedProduct);
        string error = "";
        if (!validPurchase)
        {
            error = "Could not validate purchase recipt";
        }
        // With no stored callback, the purchase is only saved.
        if (mFullGamePurchaseCompleteCallback != null)
        {
            mFullGamePurchaseCompleteCallback(validPurchase, error, e.purchasedProduct.definition.id);
        }


        // Complete tells the store the transaction is finished, whether or not validation passed.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        if (mFullGamePurchaseCompleteCallback != null)
        {
            // The failure reason is passed on as its enum name.
            mFullGamePurchaseCompleteCallback(false, p.ToString(), i.definition.id);
        }

    }

    /////////

    public static bool IsLimitedDemo()
    {
        // Always false.
        return false;
    }

    public static bool IsTriDoublerEnabled()
    {
        // True only once the tri doubler's ID has been saved as 1, which ValidateReceiptAndUnlock
        // does for NonConsumable products.
        return HasProductBeenPurchased(TRI_DOUBLER_PRODUCTID);
    }
}
