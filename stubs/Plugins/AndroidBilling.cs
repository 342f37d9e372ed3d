// Stands in for the phone store's billing plug-in that PaymentManager calls: the in-app purchase
// manager with its inventory and results, and the plug-in's native dialog and message. No billing
// service is rebuilt. The store connects, lists the products that were added and answers unpaid:
// nothing is owned, and every purchase or consume fails with a response saying it was not paid.
// Only a test's own call to AnswerPaid(true) makes it answer paid. The events fire at once,
// within the call that causes them.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidInAppPurchaseManager
{
    // PaymentManager reads the field before anything else touches the store, so it is made here.
    public static AndroidInAppPurchaseManager instance = new AndroidInAppPurchaseManager();

    public static AndroidInAppPurchaseManager Instance
    {
        get { return instance; }
    }

    public static event Action<BillingResult> ActionProductPurchased;
    public static event Action<BillingResult> ActionProductConsumed;
    public static event Action<BillingResult> ActionBillingSetupFinished;
    public static event Action<BillingResult> ActionRetrieveProducsFinished;

    public readonly BillingInventory Inventory = new BillingInventory();

    bool paid;

    /// <summary>
    /// For tests only: true makes every later purchase or consume succeed, and a purchased
    /// product is then owned.
    /// </summary>
    public void AnswerPaid(bool paid)
    {
        this.paid = paid;
    }

    public void AddProduct(string sku)
    {
        Inventory.Products.Add(new BillingProduct { SKU = sku });
    }

    public void LoadStore()
    {
        ActionBillingSetupFinished?.Invoke(new BillingResult(true, "OK", "Billing connected", null));
    }

    public void RetrieveProducDetails()
    {
        ActionRetrieveProducsFinished?.Invoke(new BillingResult(true, "OK", Inventory.Products.Count + " products", null));
    }

    public void Purchase(string sku)
    {
        if (paid)
        {
            Inventory.owned.Add(sku);
        }
        ActionProductPurchased?.Invoke(Answer(sku));
    }

    // A consumed product is used up, so it is never owned afterwards.
    public void Consume(string sku)
    {
        ActionProductConsumed?.Invoke(Answer(sku));
    }

    BillingResult Answer(string sku)
    {
        return paid ? new BillingResult(true, "OK", "Paid: " + sku, sku)
                    : new BillingResult(false, "NOT_PAID", "Not paid: " + sku, sku);
    }
}

public class BillingInventory
{
    public readonly List<BillingProduct> Products = new List<BillingProduct>();
    internal readonly HashSet<string> owned = new HashSet<string>();

    public bool IsProductPurchased(string sku)
    {
        return owned.Contains(sku);
    }
}

public class BillingProduct
{
    public string SKU;
}

public class BillingPurchase
{
    public string SKU;
}

public class BillingResult
{
    public bool isSuccess;
    public string response;
    public string message;
    public BillingPurchase purchase;

    public BillingResult(bool isSuccess, string response, string message, string sku)
    {
        this.isSuccess = isSuccess;
        this.response = response;
        this.message = message;
        purchase = new BillingPurchase { SKU = sku };
    }
}

public enum AndroidDialogResult
{
    YES,
    NO
}

/// <summary>
/// A yes/no dialog. It is the person's to answer: the one open dialog is kept in Open, and the
/// host answers it with Answer.
/// </summary>
public class AndroidDialog
{
    public static AndroidDialog Open;

    public event Action<AndroidDialogResult> ActionComplete;

    public static AndroidDialog Create(string title, string message)
    {
        Debug.Log("Dialog: " + title + " - " + message);
        Open = new AndroidDialog();
        return Open;
    }

    public void Answer(AndroidDialogResult result)
    {
        // Cleared first, as the answer may open the next dialog.
        if (Open == this)
        {
            Open = null;
        }
        ActionComplete?.Invoke(result);
    }
}

public static class AndroidMessage
{
    public static void Create(string title, string message)
    {
        Debug.Log("Message: " + title + " - " + message);
    }
}
