using UnityEngine;
using System;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;


/// <summary>
/// Relays Unity IAP callbacks to every object in listeners via SendMessage. DontRequireReceiver
/// lets a listener without a matching method be skipped instead of raising an error.
/// </summary>
public class PurchaseManager : MonoBehaviour, IStoreListener
{
    // Triggers for connecting scripts
    // Using SendMessage you can trigger success & fail actions to all your cloned scripts as well

    #region PRODUCT_ID , listeners , StoreController , Store Extensions  .

    public GameObject[] listeners;  // Cross script Trigger Trigger on both success and fail IAP

    // Cross platform Module used by IAP & the Main Classes Of IAP .

    private static IStoreController m_StoreController;          // Reference to the Purchasing system.
    /// <summary>
    /// Both references are static, so any PurchaseManager sees them once one instance has
    /// initialized. Start in a later instance then skips InitializePurchasing.
    /// </summary>
    private static IExtensionProvider m_StoreExtensionProvider; // Reference to store-specific Purchasing subsystems.

    #endregion

    // Use this for initialization
    void Start()
    {
        // If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            InitializePurchasing();

        }
    }



    #region InitializePurchasing .  


    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());


        // Keep Adding More For Your Multiple Items IAP
        builder.AddProduct(ProductId.BOOST10, ProductType.Consumable);
        // Every ID looked up in Purchase or GetProductPrice must be registered here, or WithID
        // returns null for it.
        builder.AddProduct(ProductId.BOOST20, ProductType.Consumable);
        builder.AddProduct(ProductId.BOOST50, ProductType.Consumable);
        builder.AddProduct(ProductId.FRICTION050, ProductType.Consumable);
        builder.AddProduct(ProductId.FRICTION025, ProductType.Consumable);
        builder.AddProduct(ProductId.FRICTION000, ProductType.Consumable);


        // Initialization is asynchronous. Its result arrives later through OnInitialized or
        // OnInitializeFailed, not on return.
        UnityPurchasing.Initialize(this, builder);
    }
    #endregion

    #region GetProductPrice .  


    public string GetProductPrice(string productId)
    {
        // m_StoreController is only set in OnInitialized, so call this only after that, for
        // example from an OnPurchaseInit handler.
        Product product = m_StoreController.products.WithID(productId);

        // Null means the store has no product with this ID.
        if (product == null) return null;

        return product.metadata.localizedPriceString;
    }

    #endregion

    #region Buy .  


    public void Purchase(string productId)
    {
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {

            // *Product* within Plugin . Each *product*

            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed
                // asynchronously.
                m_StoreController.InitiatePurchase(product);


            }
            // Or ... product not found . Either is not found or It  available for purchase.
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");

                // Broadcast With Reason
                foreach (GameObject target in listeners)
                {
                    // Unity's bool conversion skips both empty slots and destroyed objects.
                    if (target)
                    {
                        // These reason strings match the ones OnPurchaseFailed sends, so receivers
                        // get the same set of messages.
                        target.SendMessage("OnPurchaseFailed", "PRODUCT CURRENTLY UNAVAILABLE", SendMessageOptions.DontRequireReceiver);
                    }

                }
            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
            // retrying initiailization.
            Debug.Log("BuyProductID FAIL. Not initialized.");

            foreach (GameObject target in listeners)
            {
                if (target)
                {
                    target.SendMessage("OnPurchaseFailed", "PURCHASING SYSTEM UNAVAILABLE", SendMessageOptions.DontRequireReceiver);
                }

            }
        }
    }
    #endregion

    #region IsInitialized .  

    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }
    #endregion

    #region IAP Default Functions . 	 


    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {


        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");

        // Overall Store reference and specific like Apple,GooglePlay Store Controllers
        m_StoreController = controller;
        // IsInitialized needs both references, so both must be set before any purchase can start.
        m_StoreExtensionProvider = extensions;

        foreach (GameObject target in listeners)
        {
            if (target)
            {
                // Listeners use this signal to look up product IDs and prices, which needs
                // m_StoreController to be set.
                target.SendMessage("OnPurchaseInit", SendMessageOptions.DontRequireReceiver);
            }
        }
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }



    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        foreach (GameObject target in listeners)
        {
            if (target)
            {
                target.SendMessage("OnPurchaseSuccess", args.purchasedProduct.definition.id, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Complete tells the store the purchase is finished, so it is not delivered again.
        // Anything granted must happen in the listeners called above.
        return PurchaseProcessingResult.Complete;
    }



    // Failed Purchase, Get Reason on Console.
    // Now its up to user to handle which reason he wants to play around.
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // This logs storeSpecificId, while listeners receive definition.id on success.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));

        // The switch always overwrites this. The default branch covers any reason not listed.
        string error = "Unknown error";

        switch (failureReason)
        {
            case PurchaseFailureReason.DuplicateTransaction:
                error = "DUPLICATE TRANSACTION";
                break;
            case PurchaseFailureReason.ExistingPurchasePending:
                error = "PURCHASE PENDING";
                break;
            case PurchaseFailureReason.PaymentDeclined:
                error = "PAYMENT DECLINED";
                break;
            case PurchaseFailureReason.ProductUnavailable:
                error = "PRODUCT CURRENTLY UNAVAILABLE";
                break;
            case PurchaseFailureReason.PurchasingUnavailable:
                error = "PURCHASING SYSTEM UNAVAILABLE";
                break;
            case PurchaseFailureReason.SignatureInvalid:
                error = "INVALID SIGNATURE";
                break;
            case PurchaseFailureReason.UserCancelled:
                error = "CANCELLED BY USER";
                break;
            default:
                error = "UNKNOWN ERROR";
                break;
        }

        foreach (GameObject target in listeners)
        {
            if (target)
            {
                target.SendMessage("OnPurchaseFailed", error, SendMessageOptions.DontRequireReceiver);
            }
        }



    }

    #endregion
}
