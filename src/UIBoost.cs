/*
 * Drives one boost slot: it shows the quantity and an mm:ss countdown, toggles the use button, and
 * starts purchases through the PurchaseManager at the scene root. That manager answers by
 * SendMessage. OnPurchaseInit fills productId and the price label, and OnPurchaseSuccess or
 * OnPurchaseFailed restores the label and ends the purchase.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class UIBoost : MonoBehaviour
{
    public Text countdownText;
    public Text quantityText;
    public Text buyText;
    public BoostType boostType;
    public GameObject useButton;
    public AudioClip boostSound;
    public AudioClip buySound;
    Boost boost;
    string productId;
    string price;

    PurchaseManager purchaseManager;
    /// <summary>
    /// Set by OnBuy and cleared only by the purchase callbacks, so further taps while a purchase is
    /// open do nothing.
    /// </summary>
    bool isBuying = false;

    // Use this for initialization
    void Start()
    {
        boost = GameManager.GetInstance().GetBoost(boostType);

        GameObject purchaseObj = GameObject.Find("/PurchaseManager");

        // Without the object, purchaseManager stays null.
        if (!purchaseObj)
        {
            print("Warning: PurchaseManager not found");
            return;
        }

        purchaseManager = purchaseObj.GetComponent<PurchaseManager>();
    }

    public bool IsStarted()
    {
        // False when Start found no boost for boostType.
        return boost == null ? false : boost.IsStarted;
    }

    public void OnUse()
    {
        boost.Activate();
        GetComponent<AudioSource>().PlayOneShot(boostSound);


        // track event
        Analytics.CustomEvent("UseBoost", new Dictionary<string, object>
        {
            {"type", boostType.ToString() },
            {"quantity", boost.Quantity },
            {"level", GameManager.GetInstance().GetLevel() },
            {"progress", GameManager.GetInstance().GetLevelProgress() },
        });
    }

    public void OnBuy()
    {
        if (!isBuying)
        {
            buyText.text = "B U Y I N G . . .";
            isBuying = true;
            purchaseManager.Purchase(productId);

            // track event
            Analytics.CustomEvent("BuyBoost", new Dictionary<string, object>
            {
                {"type", boostType.ToString() },
                {"quantity", boost.Quantity },
                {"level", GameManager.GetInstance().GetLevel() },
                {"progress", GameManager.GetInstance().GetLevelProgress() },
            });
        }
    }

    public void OnPurchaseInit()
    {
        // The product id is looked up by the enum name of boostType. A null or empty price leaves
        // the label unchanged.
        productId = ProductId.GetProductId(boostType.ToString());
        price = purchaseManager.GetProductPrice(productId);
        if (buyText && !string.IsNullOrEmpty(price))
        {
            buyText.text = "5  F O R  " + price;
        }
    }

    public IEnumerator OnPurchaseSuccess(string productId)
    {
        // Every listener receives every success message, so only the slot whose product id matches
        // adds the five units. The comparison ignores case.
        if (this.productId.Equals(productId, System.StringComparison.OrdinalIgnoreCase))
        {
            // In the editor, a two-second wait delays the result.
            if (Application.isEditor)
            {
                yield return new WaitForSeconds(2);
            }
            boost.Buy(5);
            GetComponent<AudioSource>().PlayOneShot(buySound);
            quantityText.GetComponent<Animator>().SetTrigger("OnBuy");
            if (buyText && !string.IsNullOrEmpty(price))
            {
                buyText.text = "5  F O R  " + price;
            }
            print("Purchase success: " + productId);
            isBuying = false;
        }
    }

    public IEnumerator OnPurchaseFailed(string error)
    {
        if (Application.isEditor)
        {
            yield return new WaitForSeconds(2);
        }
        // The label returns to the price text only if a price was read; otherwise it keeps showing
        // the buying text.
        if (buyText && !string.IsNullOrEmpty(price))
        {
            buyText.text = "5  F O R  " + price;
        }
        print("Purchase failed: " + error);
        isBuying = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (boost != null)
        {
            if (!boost.IsStarted)
            {
                if (useButton)
                {
                    useButton.SetActive(true);
                }

                if (countdownText != null)
                {
                    countdownText.gameObject.SetActive(false);
                }
            }
            else
            {
                if (useButton)
                {
                    useButton.SetActive(false);
                }

                boost.UpdateCountdown(Time.frameCount, Time.deltaTime);

                // convert to mm:ss
                int mins = (int)(boost.Countdown / 60);
                // Splits the seconds into minutes and seconds: for example, 125.7 gives 2 and 5,
                // shown as 02:05.
                int secs = (int)(boost.Countdown % 60);

                if (countdownText != null)
                {
                    countdownText.gameObject.SetActive(true);
                    countdownText.text = string.Format("{0:D2}:{1:D2}", mins, secs);
                }
            }

            if (quantityText != null)
            {
                quantityText.text = string.Format("X {0}", boost.Quantity);
            }

            // Runs after the started check, so a quantity of zero hides the use button even while
            // the boost is not started.
            if (boost.Quantity == 0)
            {
                if (useButton)
                {
                    useButton.SetActive(false);
                }
            }
        }
    }
}
