// Stand-in for Unibill, the in-app billing package (not on these machines; billing is not rebuilt): a purchase request is only recorded, nothing is ever bought, and only a test's own call raises a completed purchase or sets a count.
using System;
using System.Collections.Generic;

public class PurchasableItem
{
    public string Id { get; set; }
    public string name { get; set; }
}

namespace Unibill
{
    public class PurchaseEvent
    {
        internal PurchaseEvent(PurchasableItem purchasedItem, string receipt)
        {
            PurchasedItem = purchasedItem;
            Receipt = receipt;
        }

        public PurchasableItem PurchasedItem { get; private set; }
        public string Receipt { get; private set; }
    }
}

public static class Unibiller
{
    public static event Action<Unibill.PurchaseEvent> onPurchaseCompleteEvent;

    /// <summary>The ids passed to initiatePurchase, oldest first.</summary>
    public static readonly List<string> requestedPurchases = new List<string>();
    /// <summary>The developer payload of the latest initiatePurchase call.</summary>
    public static string lastDeveloperPayload;

    private static readonly Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();

    // Records the request; the purchase never completes.
    public static void initiatePurchase(string id, string developerPayload)
    {
        requestedPurchases.Add(id);
        lastDeveloperPayload = developerPayload;
    }

    public static int GetPurchaseCount(PurchasableItem item)
    {
        int count;
        return item != null && item.Id != null && purchaseCounts.TryGetValue(item.Id, out count) ? count : 0;
    }

    // For tests only.
    public static void RaisePurchaseComplete(PurchasableItem item, string receipt)
    {
        Action<Unibill.PurchaseEvent> handler = onPurchaseCompleteEvent;
        if (handler != null) handler(new Unibill.PurchaseEvent(item, receipt));
    }

    // For tests only.
    public static void SetPurchaseCount(string id, int count)
    {
        purchaseCounts[id] = count;
    }
}
